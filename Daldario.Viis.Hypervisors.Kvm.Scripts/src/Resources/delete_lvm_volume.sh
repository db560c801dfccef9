#!/bin/sh
# Usage: delete_lvm_volume.sh <volume path>
# Removes a logical volume, or the file when the path is a file of a directory pool.
set -e
if [ -b "$1" ]; then
  lvremove --yes --quiet "$1" >/dev/null
else
  rm -f "$1"
fi
