#!/usr/bin/env bash
# Starts what the plug-in needs here: MariaDB (if not running), the sample OpenCart shop on
# http://127.0.0.1:8080 and the nopCommerce stand-in host on http://127.0.0.1:5080.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
"$root/stubs/db.sh"
"$root/stubs/opencart/load.sh"
cd "$root"
dotnet run --project stubs/Nop.Web/Nop.Web.csproj --urls http://127.0.0.1:5080
