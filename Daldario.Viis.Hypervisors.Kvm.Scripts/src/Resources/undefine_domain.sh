#!/bin/sh
# Usage: undefine_domain.sh <domain>
set -e
virsh undefine "$1" >/dev/null
