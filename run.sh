#!/usr/bin/env bash
# ./run.sh test  builds the program and runs the tests against the module stand-in.
# ./run.sh start builds and starts the program with the module stand-in at /dev/ttyUSB-module.
# Without DISPLAY, both start Xvfb with openbox (the form needs a window manager to be activated).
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
	dotnet build src && gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl
}

preload=$PWD/stubs/ptyserial.so
case "${1:-}" in
test)
	display
	build || exit 1
	LD_PRELOAD=$preload dotnet test tests
	;;
start)
	display
	build || exit 1
	exec 3< <(python3 stubs/module.py /dev/ttyUSB-module)
	pids=($! "${pids[@]}")
	read -r ready <&3 && echo "$ready" || exit 1
	cat <&3 &
	LD_PRELOAD=$preload mono src/bin/Debug/net48/VS_BT001_Setting.exe
	;;
*)
	echo "usage: ./run.sh test|start" >&2
	exit 2
	;;
esac
