#!/usr/bin/env bash
# Starts MariaDB if it is not running and creates the account the host and tests use (127.0.0.1, nop/nop).
set -euo pipefail
if ! mysqladmin ping --silent 2>/dev/null; then
  (service mariadb start || service mysql start) >/dev/null
  for _ in $(seq 30); do mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
fi
mysql -e "CREATE USER IF NOT EXISTS 'nop'@'127.0.0.1' IDENTIFIED BY 'nop';
          CREATE USER IF NOT EXISTS 'nop'@'localhost' IDENTIFIED BY 'nop';
          GRANT ALL ON *.* TO 'nop'@'127.0.0.1'; GRANT ALL ON *.* TO 'nop'@'localhost'; FLUSH PRIVILEGES;"
