#!/bin/sh
# Usage: create_lvm_volume.sh <logical pool> <volume name> <size in bytes>
# Creates a logical volume of the given size in the volume group of the libvirt pool, whose target
# path is /dev/<volume group>.
set -e
target=$(virsh pool-dumpxml "$1" | sed -n 's:^ *<path>\(.*\)</path>.*:\1:p' | tail -n 1)
lvcreate --yes --quiet --name "$2" --size "$3"b "$(basename "$target")" >/dev/null
