#!/usr/bin/env bash
# Builds LorriLin, brings up the server stand-in and starts the app in this terminal, pointed at it.
set -euo pipefail
cd "$(dirname "$0")"
PORTA="${PORTA:-5080}"
dotnet build LorriLin.slnx -v q -nologo >/dev/null
dotnet stubs/Servidor/bin/Debug/net10.0/Servidor.dll "$PORTA" &
SERVIDOR=$!
trap 'kill $SERVIDOR' EXIT
sleep 2
export LORRILIN_SERVIDOR="http://127.0.0.1:$PORTA"
export LORRILIN_MAPA="http://127.0.0.1:$PORTA/v2/"
export LORRILIN_GPS="${LORRILIN_GPS--23.5505,-46.6333}"
dotnet LorriLin.Droid/bin/Debug/net10.0/LorriLin.Droid.dll
