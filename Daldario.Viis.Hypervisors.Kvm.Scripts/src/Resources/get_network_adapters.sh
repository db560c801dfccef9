#!/bin/sh
# Prints "name<TAB>mac" for each network interface of the host that has a MAC address.
set -e
for device in /sys/class/net/*; do
  mac=$(cat "$device/address" 2>/dev/null || true)
  case "$mac" in
    ??:??:??:??:??:??) printf '%s\t%s\n' "$(basename "$device")" "$mac" ;;
  esac
done
