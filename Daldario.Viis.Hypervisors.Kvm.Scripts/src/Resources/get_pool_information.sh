#!/bin/sh
# Usage: get_pool_information.sh <pool>
# Prints the XML description of the storage pool.
set -e
virsh pool-dumpxml "$1"
