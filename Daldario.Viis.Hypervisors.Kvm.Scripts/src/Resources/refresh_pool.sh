#!/bin/sh
# Usage: refresh_pool.sh <pool>
set -e
virsh pool-refresh "$1" >/dev/null
