#!/usr/bin/env bash
# Undoes stubs/store-center/install.sh: removes the service registration from Mono's registry,
# drops the stand-in's database and deletes its folder.
set -euo pipefail
dir=${1:-/tmp/garlavex-store-center}
csharp -e "Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@\"SYSTEM\\CurrentControlSet\\Services\\RMSStoreCenter\", false);"
mariadb -h127.0.0.1 -P3307 -ugarlavex -pgarlavex -e "DROP DATABASE IF EXISTS garlavex_store_center;"
rm -rf "$dir"
