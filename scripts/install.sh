#!/usr/bin/env bash
# Installs the Debian packages the project runs with, where any is missing.
set -e
PKGS="mono-devel mono-fastcgi-server4 mono-4.0-service nginx postgresql gcc"
missing=""
for p in $PKGS; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
