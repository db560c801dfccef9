#!/bin/sh
# Prints "name<TAB>title" for all domains.
set -e
virsh list --all --name | while read -r name; do
  [ -n "$name" ] && printf '%s\t%s\n' "$name" "$(virsh desc --title "$name")"
done
