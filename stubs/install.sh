#!/usr/bin/env bash
# Install stand-in: seeds the registry values that the product's installer writes on Windows
# into Mono's emulated registry (HKLM lives under /etc/mono/registry when run as root).
# Usage: stubs/install.sh [install-dir] [Name=Value ...]   (default install-dir: out/)
# Extra Name=Value pairs (e.g. IsPlap=1, UpdaterIsEnabled=1, LogLevel=Debug) are written under
# HKLM\Software\Eldemex\EvsaTix; numbers become DWORDs.
set -euo pipefail
here=$(cd "$(dirname "$0")/.." && pwd)
dir="$here/out"
if [ $# -gt 0 ] && [[ "$1" != *=* ]]; then dir=$(cd "$1" && pwd); shift; fi
# The updater service runs from a copy of its own, which the bootloader (out/Updater.exe self) makes.
service_dir=${STRATUS_UPDATER_DIR:-/var/lib/stratus-updater}
software='HKEY_LOCAL_MACHINE\Software\Eldemex\EvsaTix'
arp='HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Uninstall\EvsaTix'
lines=(
  "Set(@\"$arp\", \"InstallLocation\", @\"$dir\");"
  "Set(@\"$arp\", \"ExecutableLocation\", @\"$dir/Ui.exe\");"
  "Set(@\"$arp\", \"ExecutableServiceLocation\", @\"$dir/Stratus.exe\");"
  "Set(@\"$software\", \"deviceId\", \"$(cat /etc/machine-id 2>/dev/null || hostname)\");"
  "Set(@\"$software\", \"UpdaterInstallLocation\", @\"$service_dir\");"
  "Set(@\"$software\", \"UpdaterServiceLocation\", @\"$service_dir/Updater.exe\");"
  "Set(@\"$software\", \"UpdaterBootloaderLocation\", @\"$dir/Updater.exe\");"
  "Set(@\"$software\", \"UpdaterUpgradeLocation\", @\"$dir/Upgrade\");"
)
for pair in IsPlap=0 UpdaterIsEnabled=0 AlwaysOn=0 "$@"; do
  lines+=("Set(@\"$software\", \"${pair%%=*}\", \"${pair#*=}\");")
done
{
  echo 'System.Action<string, string, string> Set = (key, name, value) => { int n; if (int.TryParse(value, out n)) Microsoft.Win32.Registry.SetValue(key, name, n, Microsoft.Win32.RegistryValueKind.DWord); else Microsoft.Win32.Registry.SetValue(key, name, value); };'
  printf '%s\n' "${lines[@]}"
} | csharp 2>&1 | (! grep -i error >&2)
echo "Registry seeded for $dir"
