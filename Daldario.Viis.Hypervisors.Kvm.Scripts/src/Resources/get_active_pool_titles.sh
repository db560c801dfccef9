#!/bin/sh
# Prints the names of the active storage pools, one per line.
set -e
virsh pool-list --name
