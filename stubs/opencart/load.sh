#!/usr/bin/env bash
# Stands in for an installed OpenCart shop: (re)creates database `opencart` from schema.sql and sample.sql, puts the
# plug-in's bridge (src/wa-phase1.php, token filled in) beside config.php, and serves this folder with PHP's built-in
# web server on http://127.0.0.1:8080 unless something already listens there.
# OC_BRIDGE_TOKEN overrides the bridge token; the bridge then answers at http://127.0.0.1:8080/wa-phase1.php.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
token=${OC_BRIDGE_TOKEN:-5f3c9a7e1b2d4c6a8e0f1a2b3c4d5e6f}

if mysql -e 'SELECT 1' >/dev/null 2>&1; then db=(mysql); else db=(mysql -h127.0.0.1 -unop -pnop); fi
"${db[@]}" -e 'DROP DATABASE IF EXISTS opencart; CREATE DATABASE opencart CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;'
cat "$here/schema.sql" "$here/sample.sql" | "${db[@]}" opencart

sed "s/__WA_MIGRATION_TOKEN__/$token/" "$here/../../src/wa-phase1.php" > "$here/wa-phase1.php"

if ! (exec 3<>/dev/tcp/127.0.0.1/8080) 2>/dev/null; then
  nohup php -S 127.0.0.1:8080 -t "$here" >/tmp/opencart-php.log 2>&1 &
  for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/8080) 2>/dev/null && break; sleep 0.1; done
fi
