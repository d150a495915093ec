#!/usr/bin/env python3
"""Rewrites src/Excluded.props so that the src build holds every file that compiles with what
stubs/ holds now: it builds all of src, leaves out each file that reports an error, and builds
again until no error is left. The repeats (first group of Excluded.props) stay as they are.
Run from anywhere in the checkout: python3 build/update-excluded.py
With --declarations it leaves out only the files whose declarations fail (method bodies are not
compiled), so that a normal build then shows the errors in the bodies of all the others."""
import os, re, subprocess, sys

root = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
props = os.path.join(root, "src", "Excluded.props")
error = re.compile(r"^(.*?)\(\d+,\d+\): error ([A-Z]+\d+)")

def write(left_out):
    text = open(props).read()
    head, _, _ = text.partition("  <!-- Files that do not compile yet")
    lines = "".join(f'    <Compile Remove="{f}" />\n' for f in sorted(left_out, key=str.lower))
    open(props, "w").write(head + "  <!-- Files that do not compile yet with what stubs/ holds; `-p:AllSrc=true` builds them too. -->\n"
                           "  <ItemGroup Condition=\"'$(AllSrc)' != 'true'\">\n" + lines + "  </ItemGroup>\n</Project>\n")

def failing():
    command = ["dotnet", "build", os.path.join(root, "src", "Game.csproj"), "-nologo", "-clp:ErrorsOnly;NoSummary"]
    if "--declarations" in sys.argv:
        command.append("-p:ProduceOnlyReferenceAssembly=true")
    out = subprocess.run(command, capture_output=True, text=True).stdout
    files = set()
    for line in out.splitlines():
        m = error.match(line.strip())
        if not m:
            continue
        path = os.path.relpath(m.group(1), os.path.join(root, "src"))
        if path.startswith(".."):
            sys.exit("error outside src/: " + line.strip())
        files.add(path)
    if not files and " error " in out:
        sys.exit(out)
    return files

left_out = set()
write(left_out)
while True:
    new = failing()
    if not new:
        break
    left_out |= new
    write(left_out)
    print(f"left out {len(left_out)} files", flush=True)
print(f"done: {len(left_out)} files left out")
