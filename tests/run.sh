#!/usr/bin/env bash
# Builds and runs the tests on Linux. WPF does not run there, but its managed assemblies load:
# this puts those of NuGet's Microsoft.WindowsDesktop.App.Runtime package in place as the
# Microsoft.WindowsDesktop.App framework, when no such framework is installed, then runs dotnet test.
set -euo pipefail
cd "$(dirname "$0")"
version=10.0.12
case "$(uname -m)" in aarch64|arm64) rid=win-arm64 ;; *) rid=win-x64 ;; esac

dotnet restore
root=$(dirname "$(readlink -f "$(command -v dotnet)")")
framework="$root/shared/Microsoft.WindowsDesktop.App/$version"
if [ ! -d "$framework" ]; then
  packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
  mkdir -p "$framework"
  cp "$packages/microsoft.windowsdesktop.app.runtime.$rid/$version/runtimes/$rid/lib/net10.0/"*.{dll,json} "$framework/"
fi

dotnet test --no-restore
