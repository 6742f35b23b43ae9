#!/usr/bin/env bash
# Starts the launcher in a stand-in game folder: builds the launcher and the engine stand-in, lays
# out out/game from them and from stubs/game, and runs the launcher there with mono, on the current
# display or under xvfb-run when there is none. Impact is mapped to an installed sans.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build src -c Release -o out/game
dotnet build stubs/xrEngine -c Release -o out/game/bin_x64
cp stubs/game/* out/game/
export FONTCONFIG_FILE="$PWD/stubs/fonts.conf"
cd out/game
if [ -n "${DISPLAY:-}" ]; then exec mono BelvaRioLauncher.exe; fi
exec xvfb-run -a mono BelvaRioLauncher.exe
