#!/usr/bin/env bash
# STAND-IN (stub) for the network caller-ID device, which can't be had here; not the real device.
# Sends one caller-ID packet, one line of ASCII text as the device sends for an incoming call
# (line, date, time, number), over UDP to this machine, where Welronex.CallerID listens.
# Usage: stubs/caller-id-device.sh NUMBER [PORT]   (PORT: DevicePort in App.config, 4000)
set -eu
number=${1:?usage: caller-id-device.sh NUMBER [PORT]}
port=${2:-4000}
printf '01 I %s %s %s\r\n' "$(date +%d/%m)" "$(date +%H:%M)" "$number" > "/dev/udp/127.0.0.1/$port"
