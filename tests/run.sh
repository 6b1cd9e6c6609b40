#!/usr/bin/env bash
# Builds the solution and runs the xunit tests under Mono; ends with "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build Evvovik.slnx -nologo -v:q -clp:ErrorsOnly || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
log=$(mktemp)
# WinForms under Mono needs an X display: without one, the run gets its own Xvfb.
xvfb=(); [ -z "${DISPLAY:-}" ] && xvfb=(xvfb-run -a)
"${xvfb[@]}" mono "$runner" tests/bin/Debug/net48/Evvovik.Tests.dll -noshadow -parallel none "$@" 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
total=$(grep -oE 'Total: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
failed=$(grep -oE 'Failed: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
errors=$(grep -oE 'Errors: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
rm -f "$log"
echo "$(( ${total:-0} - ${failed:-0} )) passed, $(( ${failed:-0} + ${errors:-0} )) failed"
# A run that executed no test (say, filters that select nothing) fails.
[ "${total:-0}" -gt 0 ] || { echo "No test ran"; exit 1; }
[ "$rc" -eq 0 ]
