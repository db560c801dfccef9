#!/bin/sh
# Usage: change_vm_state.sh <domain> <start|shutdown|reboot|suspend>
# Asks libvirt to change the state of the domain.
set -e
virsh "$2" "$1"
