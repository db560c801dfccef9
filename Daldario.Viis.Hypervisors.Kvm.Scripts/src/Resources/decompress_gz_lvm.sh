#!/bin/sh
# Usage: decompress_gz_lvm.sh <image.gz> <logical volume device> <task directory>
# Decompresses the image onto the block device as decompress_gz_core.sh does (uploaded beside it
# with decompress_gz.sh), then flushes the device.
set -e
sh "$(dirname "$0")/decompress_gz_core.sh" "$@"
sync
