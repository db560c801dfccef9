#!/bin/sh
# Usage: get_vm_information.sh <domain>
# Prints the XML description of the domain.
set -e
virsh dumpxml "$1"
