# Stands in for the state of a KVM/libvirt host; sourced by the host-tool stand-ins beside it (virsh,
# ip, lvcreate, lvremove, lvs, mount, umount). The state lives in ~/kvm-host of the account that runs
# them (the sudo caller's account under sudo):
#   domains/<name>.xml, .state, .autostart   defined domains, their state and autostart mark
#   pools/<name>.xml                          storage pools (all active)
#   networks/<name>                           libvirt networks: "<bridge> <address its DHCP gives guests>"
#   neigh                                     neighbour (ARP) table: "<ip> dev <dev> lladdr <mac> REACHABLE"
#   lvm/<group>/<volume>                      logical volumes
#   image-files/<image path>/                 files inside images, shown at their mount points
#   mounts                                    "<mount point> <image>"
# A new state holds the directory pool "default" (on images/) and the network "default" (virbr0),
# whose guests get the address of the SSH test host, 127.0.0.1.
account=${SUDO_USER:-$(id -un)}
state=$(getent passwd "$account" | cut -d: -f6)/kvm-host
if [ ! -d "$state/domains" ]; then
  mkdir -p "$state/domains" "$state/pools" "$state/networks" "$state/images" "$state/lvm" "$state/image-files"
  : > "$state/neigh"
  : > "$state/mounts"
  printf '<pool type="dir">\n  <name>default</name>\n  <target>\n    <path>%s</path>\n  </target>\n</pool>\n' \
    "$state/images" > "$state/pools/default.xml"
  echo "virbr0 127.0.0.1" > "$state/networks/default"
fi

fail() {
  echo "error: $*" >&2
  exit 1
}
