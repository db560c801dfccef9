#!/bin/sh
# Usage: define_svm_domain.sh <domain xml file>
set -e
virsh define "$1" >/dev/null
