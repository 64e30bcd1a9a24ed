# Stand-in environment for running the programs on this machine: source it from the repository root
# (". stubs/env.sh"). Mono's file-backed registry and event log take the place of Windows' own,
# stubs/bin the Windows tools, and every stand-in keeps its state under STUBS_STATE_DIR.
# A variable already set is kept, so tests and users can point each at a folder of their own.
: "${STUBS_STATE_DIR:=$PWD/state}"
: "${MONO_REGISTRY_PATH:=$STUBS_STATE_DIR/registry}"
: "${MONO_EVENTLOG_TYPE:=local:$STUBS_STATE_DIR/eventlog}"
: "${WMI_REPOSITORY:=$STUBS_STATE_DIR/wmi.xml}"
: "${SystemRoot:=$STUBS_STATE_DIR/Windows}"
export STUBS_STATE_DIR MONO_REGISTRY_PATH MONO_EVENTLOG_TYPE MONO_IOMAP=all WMI_REPOSITORY SystemRoot
case ":$PATH:" in *":$PWD/stubs/bin:"*) ;; *) export PATH="$PWD/stubs/bin:$PATH" ;; esac
mkdir -p "$STUBS_STATE_DIR" "$SystemRoot"
# The keys a Windows machine has, copied when the registry folder is new; later runs keep what the
# programs and the user wrote or deleted.
[ -e "$MONO_REGISTRY_PATH" ] || { mkdir -p "$MONO_REGISTRY_PATH" && cp -r stubs/registry/. "$MONO_REGISTRY_PATH/"; }
# The WMI repository of the System.Management stand-in: the sample machine, also copied once.
[ -e "$WMI_REPOSITORY" ] || cp stubs/wmi.xml "$WMI_REPOSITORY"
# %SystemRoot% (the Windows folder: System32\drivers\etc\hosts), copied once.
cp -rn stubs/Windows/. "$SystemRoot/"
