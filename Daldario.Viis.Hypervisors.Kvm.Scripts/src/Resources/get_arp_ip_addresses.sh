#!/bin/sh
# Prints the IPv4 addresses of the host's neighbour (ARP) table, one per line.
set -e
ip -4 neigh show | cut -d ' ' -f 1
