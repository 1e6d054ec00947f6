#!/usr/bin/env bash
# Builds and runs the tests on a clean checkout: installs MariaDB from Debian's packages if it is
# missing, starts it on 127.0.0.1, makes the test account, then runs dotnet test.
set -euo pipefail
export PATH="$PATH:/usr/sbin:/sbin"
cd "$(dirname "$0")/.."

if ! command -v mariadbd >/dev/null; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq
  apt-get install -y -qq mariadb-server >/dev/null
fi

if ! mariadb-admin --protocol=socket ping --silent 2>/dev/null; then
  mkdir -p /run/mysqld
  chown mysql:mysql /run/mysqld
  mariadbd --user=mysql --bind-address=127.0.0.1 --port=3306 >/tmp/servicepos-mariadb.log 2>&1 &
  for _ in $(seq 1 60); do
    mariadb-admin --protocol=socket ping --silent 2>/dev/null && break
    sleep 1
  done
fi

mariadb --protocol=socket -uroot -e "
  CREATE USER IF NOT EXISTS 'servicepos'@'127.0.0.1' IDENTIFIED BY 'servicepos';
  GRANT ALL PRIVILEGES ON *.* TO 'servicepos'@'127.0.0.1';
  FLUSH PRIVILEGES;"

dotnet test tests/ServicePOS.Tests
