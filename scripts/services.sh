#!/usr/bin/env bash
# Installs (when missing) and starts MariaDB and Redis on loopback, creates the project's
# databases and login, and loads every schema file the parts ship (*/sql/*.sql).
# Safe to run again: the project's databases are recreated from the schema files each time.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v mysqld >/dev/null || ! command -v redis-server >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server redis-server >/dev/null
fi

if ! mysqladmin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null
fi
if ! redis-cli ping >/dev/null 2>&1; then
    redis-server --daemonize yes --bind 127.0.0.1 --port 6379 --save '' --dir /tmp >/dev/null
fi
for i in $(seq 1 30); do mysqladmin ping >/dev/null 2>&1 && redis-cli ping >/dev/null 2>&1 && break; sleep 1; done
redis-cli flushall >/dev/null

DATABASES="Meltalix_core Meltalix_merchantbase Meltalix_flowcraft Meltalix_jobcenter"
for db in $DATABASES; do
    mysql -u root -e "DROP DATABASE IF EXISTS \`$db\`; CREATE DATABASE \`$db\` CHARACTER SET utf8mb4;"
done
mysql -u root -e "CREATE USER IF NOT EXISTS 'meltalix'@'127.0.0.1' IDENTIFIED BY 'meltalix';
                  CREATE USER IF NOT EXISTS 'meltalix'@'localhost' IDENTIFIED BY 'meltalix';"
for db in $DATABASES; do
    mysql -u root -e "GRANT ALL ON \`$db\`.* TO 'meltalix'@'127.0.0.1'; GRANT ALL ON \`$db\`.* TO 'meltalix'@'localhost';"
done

# Each schema file starts with USE <database>; files load in path order.
for f in $(ls */sql/*.sql 2>/dev/null | sort); do
    mysql -u root < "$f"
done
echo "services: MariaDB and Redis ready"
