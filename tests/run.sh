#!/usr/bin/env bash
# Builds the checker, then runs the real .exe under Mono against registry folders of its own.
set -u
cd "$(dirname "$0")/.."
dotnet build src -nologo -v q >/dev/null || { echo "build failed"; echo "0 passed, 1 failed"; exit 1; }
exe=$PWD/src/bin/Debug/net48/Agent.DotNETChecker.exe
tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
passed=0 failed=0

key() { # key DIR VERSION: a registry folder DIR holding NDP\v4\Full with that Version value
  local k="$1/LocalMachine/software/microsoft/net framework setup/ndp/v4/full"
  mkdir -p "$k" && echo "<values><value name=\"Version\" type=\"string\">$2</value></values>" > "$k/values.xml"
}

check() { # check NAME STATUS PATTERN REGISTRY [COMMAND...]: runs the checker, wants STATUS and PATTERN
  local name=$1 want=$2 pattern=$3 reg=$4 out rc; shift 4
  out=$(MONO_REGISTRY_PATH=$reg "${@:-mono}" "$exe" 2>&1); rc=$?
  if [ "$rc" = "$want" ] && grep -qE -- "$pattern" <<<"$out"; then
    passed=$((passed + 1)); echo "ok   $name"
  else
    failed=$((failed + 1)); echo "FAIL $name: status $rc, output: $out"
  fi
}

key "$tmp/ok" 4.8.09032
check "key present: major version, 1337 (seen as 57)" 57 '^4$' "$tmp/ok"
check "key absent: 2" 2 'not present: null$' "$tmp/none"
key "$tmp/bad" Version4.8
check "Version beginning with Version: 2" 2 'not present: Version4\.8$' "$tmp/bad"
touch "$tmp/file"
check "registry is a plain file: 60" 60 'Unexpected exception' "$tmp/file"
mkdir "$tmp/empty"
check "System.Web missing: 42" 42 'Missing full \.net profile' "$tmp/ok" \
  unshare -m sh -c 'mount --bind "$0" /usr/lib/mono/gac/System.Web && exec mono "$1"' "$tmp/empty"

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
