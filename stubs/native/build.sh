#!/usr/bin/env bash
# Builds the native stand-ins (Painting, PerspectiveDll, BrilatorCloud) with gcc into the
# library names Mono looks up on Linux for the program's DllImports, and puts them into every
# folder given:  bash stubs/native/build.sh OUTDIR [OUTDIR...]
set -eo pipefail
src="$(cd "$(dirname "$0")" && pwd)"
[ $# -gt 0 ] || { echo "usage: $0 OUTDIR [OUTDIR...]" >&2; exit 2; }
first="$1"
mkdir -p "$first"
for lib in Painting PerspectiveDll BrilatorCloud; do
  gcc -O2 -shared -fPIC -fvisibility=hidden -o "$first/lib$lib.so" "$src/$lib.c" -lm
done
shift
for dir in "$@"; do
  mkdir -p "$dir"
  cp "$first"/libPainting.so "$first"/libPerspectiveDll.so "$first"/libBrilatorCloud.so "$dir"/
done
