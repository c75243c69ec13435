#!/usr/bin/env bash
# Builds the stand-in TouchScreenContronlDLL.dll and puts it where DependDll looks for it under Mono:
# CommonApplicationData ("/usr/share") + "\Lenovo\...\TouchScreenContronlDLL.dll", a file in /usr whose
# name holds the backslashes. Needs root.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -o '/usr/share\Lenovo\ImController\Plugins\EvveNix\x86\TouchScreenContronlDLL.dll' "$here/TouchScreenContronlDLL.c"
