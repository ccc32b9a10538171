OUTPUT = src/FileProfileAnalyzer/bin/Debug/net48

all:
	dotnet build src/TestRunner/TestRunner.csproj
	gcc -shared -fPIC -o $(OUTPUT)/libkernel32.so stubs/kernel32.c

test: all
	cd src/FileProfileAnalyzer && xvfb-run -a mono --debug ../TestRunner/bin/Debug/net48/TestRunner.exe

.PHONY: all test
