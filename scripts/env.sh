# Sourced by test.sh and the example's start: the run environment of the driver under Mono.
# Builds the ole32 stand-in (stubs/ole32.c) into build/, and sets the code page, paths and registry.
root=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
mkdir -p "$root/build"
if [ ! -f "$root/build/libole32.so" ] || [ "$root/stubs/ole32.c" -nt "$root/build/libole32.so" ]; then
    gcc -shared -fPIC -o "$root/build/libole32.so" "$root/stubs/ole32.c"
fi
export LD_LIBRARY_PATH="$root/build${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export LANG=ru_RU.windows1251 LC_ALL=ru_RU.windows1251
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$root/build/registry}"
mkdir -p "$MONO_REGISTRY_PATH"
