#!/usr/bin/env bash
# Setup of this machine's stand-ins, safe to run again: installs from Debian's packages what the
# build, the tests and the programs need here (Mono, libgdiplus, Xvfb, CUPS), starts cupsd and adds
# the printer stand-in, a CUPS queue whose device is file:///dev/null, made the default printer.
set -e
packages="mono-devel libgdiplus xvfb xauth cups-daemon cups-client cups-ipp-utils"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q --no-install-recommends $missing
fi
# CUPS refuses file: devices unless told otherwise.
grep -q '^FileDevice Yes' /etc/cups/cups-files.conf || echo 'FileDevice Yes' >> /etc/cups/cups-files.conf
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 30); do lpstat -r >/dev/null 2>&1 && break; sleep 1; done
lpstat -p SmartPrintTest >/dev/null 2>&1 || lpadmin -p SmartPrintTest -E -v file:///dev/null
lpadmin -d SmartPrintTest
