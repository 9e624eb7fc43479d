#!/usr/bin/env bash
# Builds the launcher, starts the stand-ins (servers.sh), lays the installed game folder in .run/app as it
# is shipped (BelveDor.exe, FocusMELREMEX.exe with its user32 stand-in, the stand-in game, the installed
# update/check.ini, the classic game folder) and starts the launcher there with the arguments given.
# Parts already laid stay, so a second start finds the update installed; remove .run/app to start over.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
app="$root/.run/app"

dotnet build "$root/AlleMex" -v q -nologo
dotnet build "$root/FocusMELREMEX" -v q -nologo
bash "$root/stubs/servers.sh"

mkdir -p "$app/update" "$app/RentetiaGameClassic/classic/run"
cp "$root"/AlleMex/bin/Debug/net48/* "$app/"
cp "$root"/FocusMELREMEX/bin/Debug/net48/{FocusMELREMEX.exe,libuser32.so} "$app/"
cp --remove-destination "$root/stubs/game/bin/MELREMEX.exe" "$app/"
cp --remove-destination "$root/stubs/game/bin/MELREMEX.exe" "$app/RentetiaGameClassic/classic/run/"
[ -f "$app/update/check.ini" ] || cp "$root/stubs/installed/update/check.ini" "$app/update/"

cd "$app"
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then
  exec mono BelveDor.exe "$@"
else
  exec xvfb-run -a mono BelveDor.exe "$@"
fi
