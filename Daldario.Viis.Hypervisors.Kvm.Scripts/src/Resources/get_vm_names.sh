#!/bin/sh
# Prints the names of all domains, running or not, one per line.
set -e
virsh list --all --name
