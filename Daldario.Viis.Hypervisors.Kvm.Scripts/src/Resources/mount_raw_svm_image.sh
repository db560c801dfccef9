#!/bin/sh
# Usage: mount_raw_svm_image.sh <raw image> <mount point> <byte offset of the partition>
# Mounts the partition at the offset of the raw SVM image.
set -e
mkdir -p "$2"
mount -o loop,offset="$3" "$1" "$2"
