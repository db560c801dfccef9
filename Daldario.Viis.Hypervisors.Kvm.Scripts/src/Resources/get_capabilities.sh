#!/bin/sh
# Prints the capabilities XML of the host.
set -e
virsh capabilities
