#!/bin/sh
# Usage: get_lvm_device_path.sh <logical volume name>
# Prints the device path of the logical volume.
set -e
lvs --noheadings --options lv_name,lv_path | while read -r name path; do
  [ "$name" = "$1" ] && printf '%s' "$path"
done
