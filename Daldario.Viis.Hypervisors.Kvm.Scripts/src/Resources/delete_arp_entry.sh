#!/bin/sh
# Usage: delete_arp_entry.sh <ip address>
# Deletes the host's neighbour (ARP) entries of the address on every device.
set -e
ip -4 neigh show to "$1" | while read -r address _ device _; do
  ip neigh del "$address" dev "$device"
done
