#!/usr/bin/env bash
# Stand-in store center (门店中心): not the real service, only what the offline updater reads of
# an installed one. It lays out a store-center folder (default /tmp/garlavex-store-center) with
# Data/Settings.config pointing at the MariaDB that .ci/mariadb starts, a MySql/ and a
# ServiceUpgrate/ subfolder and a few files; loads that folder's database (system_config with
# db_use_version); and registers the folder as the installed service in Mono's registry.
# stubs/store-center/uninstall.sh undoes it.
set -euo pipefail
dir=${1:-/tmp/garlavex-store-center}
version=${2:-1.0.0}
db=garlavex_store_center

mkdir -p "$dir/Data" "$dir/MySql" "$dir/ServiceUpgrate" "$dir/Bin"
cat > "$dir/Data/Settings.config" <<XML
<?xml version="1.0" encoding="utf-8"?>
<Settings>
  <DBConnectionString>server=127.0.0.1;port=3307;uid=garlavex;pwd=garlavex;database=$db</DBConnectionString>
</Settings>
XML
echo "store center service" > "$dir/StoreCenter.Service.exe"
echo "store center library" > "$dir/Bin/StoreCenter.Core.dll"
echo "database files" > "$dir/MySql/ibdata1"
echo "online upgrade service" > "$dir/ServiceUpgrate/ServiceUpgrate.exe"

mariadb -h127.0.0.1 -P3307 -ugarlavex -pgarlavex -e "
    CREATE DATABASE IF NOT EXISTS $db;
    CREATE TABLE IF NOT EXISTS $db.system_config (\`key\` VARCHAR(64) PRIMARY KEY, \`value\` VARCHAR(255));
    REPLACE INTO $db.system_config VALUES ('db_use_version', '$version');"

csharp -e "Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SYSTEM\\CurrentControlSet\\Services\\RMSStoreCenter\").SetValue(\"ImagePath\", \"\\\"$dir/StoreCenter.Service.exe\\\"\");"
echo "store center stand-in at $dir, version $version"
