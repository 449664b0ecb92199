#!/usr/bin/env bash
# Makes a Debian 12 machine ready to build, run and test LabelPrinter. Run as root; safe to run again.
# Installs Mono, CUPS with the cups-pdf backend and poppler-utils, rebuilds libgdiplus with cairo text,
# starts cupsd, adds the stand-in label printer queue, fetches the two fonts into label/ and writes
# the user.config that points the no-argument start at label/ and at that queue.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
queue=LabelPrinter
export DEBIAN_FRONTEND=noninteractive

apt-get update -q
apt-get install -y -q mono-devel libgdiplus cups-daemon cups-client printer-driver-cups-pdf poppler-utils

# Debian's libgdiplus draws text through Pango, which shows fonts from a PrivateFontCollection as empty
# boxes. Debian's own source of it, built without Pango's dev files, draws text with cairo instead.
if ldd /usr/lib/libgdiplus.so.0 | grep -q pango; then
  sed 's/^Types: deb$/Types: deb-src/' /etc/apt/sources.list.d/debian.sources > /etc/apt/sources.list.d/debian-src.sources
  apt-get update -q
  apt-get remove -y -q libpango1.0-dev || true
  apt-get install -y -q dpkg-dev build-essential pkg-config libcairo2-dev libglib2.0-dev libexif-dev \
    libgif-dev libjpeg-dev libtiff-dev libpng-dev libfontconfig-dev libfreetype-dev libx11-dev
  build=$(mktemp -d)
  (cd "$build" && apt-get source -q libgdiplus && cd libgdiplus-*/ && ./configure -q && make -s -C src)
  cp -L "$build"/libgdiplus-*/src/.libs/libgdiplus.so.0 /usr/lib/libgdiplus.so.0
  rm -rf "$build"
fi

pgrep -x cupsd > /dev/null || cupsd
lpadmin -p "$queue" -E -v cups-pdf:/ -P "$here/stubs/label-printer.ppd"

# The code loads ROOT + "BEBAS___.ttf" and ROOT + "Oswald-Light.ttf".
if [ ! -f "$here/label/BEBAS___.ttf" ] || [ ! -f "$here/label/Oswald-Light.ttf" ]; then
  fonts=$(mktemp -d)
  (cd "$fonts" && npm pack -q @expo-google-fonts/bebas-neue@0.4.1 @expo-google-fonts/oswald@0.4.2 > /dev/null \
    && for t in *.tgz; do tar xzf "$t" && mv package "${t%.tgz}"; done)
  cp "$fonts"/*bebas-neue*/400Regular/BebasNeue_400Regular.ttf "$here/label/BEBAS___.ttf"
  cp "$fonts"/*oswald*/300Light/Oswald_300Light.ttf "$here/label/Oswald-Light.ttf"
  rm -rf "$fonts"
fi

# Mono reads user-scoped settings from this file, named after the exe's absolute path.
exe="$here/src/bin/Debug/net48/LabelPrinter.exe"
conf="$HOME/.local/share/LabelPrinter/LabelPrinter.exe_Url_$(printf '%s' "file://$exe" | sha1sum | cut -d' ' -f1)"
mkdir -p "$conf"
cat > "$conf/user.config" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <configSections>
    <sectionGroup name="userSettings" type="System.Configuration.UserSettingsGroup, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089">
      <section name="LabelPrinter.Settings1" type="System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" allowExeDefinition="MachineToLocalUser" requirePermission="false" />
    </sectionGroup>
  </configSections>
  <userSettings>
    <LabelPrinter.Settings1>
      <setting name="path" serializeAs="String"><value>$here/label/</value></setting>
      <setting name="Printer_Name" serializeAs="String"><value>$queue</value></setting>
    </LabelPrinter.Settings1>
  </userSettings>
</configuration>
EOF
echo "setup done: queue $queue, label root $here/label/"
