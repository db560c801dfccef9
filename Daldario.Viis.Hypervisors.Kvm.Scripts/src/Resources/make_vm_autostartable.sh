#!/bin/sh
# Usage: make_vm_autostartable.sh <domain>
set -e
virsh autostart "$1" >/dev/null
