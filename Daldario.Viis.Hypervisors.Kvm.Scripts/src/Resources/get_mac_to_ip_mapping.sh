#!/bin/sh
# Usage: get_mac_to_ip_mapping.sh <mac address>
# Prints "mac<TAB>ip" for each IPv4 neighbour (ARP) entry of the MAC address.
set -e
ip -4 neigh show | grep -i " lladdr $1 " | awk -v columns="5 1" -f "$(dirname "$0")/get_column_values.awk"
