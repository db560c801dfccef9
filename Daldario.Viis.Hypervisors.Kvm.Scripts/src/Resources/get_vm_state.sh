#!/bin/sh
# Usage: get_vm_state.sh <domain>
# Prints the state of the domain ("running", "shut off", ...) without a line end.
set -e
state=$(virsh domstate "$1")
printf '%s' "$state"
