#!/bin/sh
# Prints the version of virsh; fails when libvirt does not answer.
set -e
virsh --version
