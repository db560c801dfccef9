#!/bin/sh
# Usage: unmount.sh <mount point>
set -e
umount "$1"
rmdir "$1"
