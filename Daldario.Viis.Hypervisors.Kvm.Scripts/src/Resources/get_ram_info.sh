#!/bin/sh
# Prints "total<TAB>free<TAB>cached" memory of the host in bytes.
set -e
awk '/^MemTotal:/ { total = $2 } /^MemFree:/ { free = $2 } /^Cached:/ { cached = $2 }
     END { printf "%.0f\t%.0f\t%.0f\n", total * 1024, free * 1024, cached * 1024 }' /proc/meminfo
