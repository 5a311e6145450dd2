#!/usr/bin/env bash
# ./run.sh test builds the program and runs the tests.
# Without DISPLAY, it starts Xvfb with openbox (the form needs a window manager to be activated).
set -u
cd "$(dirname "$0")"
pids=()
trap '[ ${#pids[@]} -eq 0 ] || kill "${pids[@]}" 2>/dev/null' EXIT

display() {
	[ -n "${DISPLAY:-}" ] && return
	local n=99
	while [ -e /tmp/.X11-unix/X$n ] || [ -e /tmp/.X$n-lock ]; do n=$((n + 1)); done
	Xvfb :$n -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 &
	pids+=($!)
	export DISPLAY=:$n
	while [ ! -e /tmp/.X11-unix/X$n ]; do sleep 0.1; done
	openbox >/dev/null 2>&1 &
	pids+=($!)
}

build() {
	dotnet build src
}

case "${1:-}" in
test)
	display
	build || exit 1
	dotnet test tests
	;;
*)
	echo "usage: ./run.sh test" >&2
	exit 2
	;;
esac
