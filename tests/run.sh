#!/usr/bin/env bash
# Builds the solution and runs every test on a clean checkout, starting what the tests need:
# cupsd with the cups-pdf queue "PDF" (the printer's stand-in) and the font "Lucida Console" (its
# stand-in, a fontconfig alias).
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
cp tests/lucida-console.conf /etc/fonts/conf.d/30-lucida-console.conf
if ! LC_ALL=C lpstat -r 2>/dev/null | grep -q 'is running'; then
  cupsd
  for i in $(seq 30); do LC_ALL=C lpstat -r 2>/dev/null | grep -q 'is running' && break; sleep 1; done
fi
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
dotnet build Enterprise.sln
xvfb-run -a dotnet test tests/Tests.csproj --no-build
