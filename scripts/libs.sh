#!/usr/bin/env bash
# Installs the browser libraries of package.json from the npm registry and copies the files the pages load
# to web/Scripts/lib/ (served by the site as /Scripts/lib/...).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
npm install --no-audit --no-fund --loglevel=error
mkdir -p web/Scripts/lib
cp node_modules/jquery/dist/jquery.min.js web/Scripts/lib/
cp node_modules/bootstrap/dist/js/bootstrap.bundle.min.js web/Scripts/lib/
cp node_modules/bootstrap/dist/css/bootstrap.min.css web/Scripts/lib/
