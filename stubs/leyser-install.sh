#!/usr/bin/env bash
# レーザーシステム（LeySer Services 8.5）のインストールの代替（スタブ）: 本体は入れず、Mono のレジストリに Install_Dir を登録してフォルダを作るだけです。
# 使い方: bash stubs/leyser-install.sh MODE DIR   (MODE: Client, Server, ASP)
set -eu
mode=${1:?MODE: Client, Server or ASP}
dir=$(realpath -m "${2:?DIR}")
case "$mode" in
    Client|Server) key="SOFTWARE\\\\GrapeCity\\\\LeySer Services 8.5\\\\$mode"; sub=$mode ;;
    ASP) key="SOFTWARE\\\\GrapeCity\\\\LeySer Services 8.5(ASP)\\\\Client"; sub=Client ;;
    *) echo "MODE は Client, Server, ASP のいずれかです。" >&2; exit 2 ;;
esac
mkdir -p "$dir/$sub"
csharp -e "using (var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(\"$key\")) k.SetValue(\"Install_Dir\", \"$dir\");"
echo "$mode: Install_Dir=$dir"
