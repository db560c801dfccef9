#!/bin/sh
# Prints the names of the active libvirt networks, one per line.
set -e
virsh net-list --name
