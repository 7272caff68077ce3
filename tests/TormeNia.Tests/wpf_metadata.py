# Mono has no WPF and refuses reference assemblies, so a class that merely holds a WPF-typed field
# (AppUtil.bibleDiscovery, a TormeNiaMain window) could not even be loaded under the tests. This
# copies the framework's WPF reference assemblies beside the tests with their
# ReferenceAssemblyAttribute renamed, so the types load; calling a WPF method still fails.
import os, sys
src, dst = sys.argv[1], sys.argv[2]
for name in ("PresentationCore.dll", "PresentationFramework.dll", "WindowsBase.dll", "System.Xaml.dll"):
    with open(os.path.join(src, name), "rb") as f:
        data = f.read()
    with open(os.path.join(dst, name), "wb") as f:
        f.write(data.replace(b"ReferenceAssemblyAttribute", b"ReferenceAssemblyAttributX"))
