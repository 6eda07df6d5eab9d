# Builds WelveVel.exe, commonCom.dll and the stand-ins of stubs/ into bin/; `make test` runs the tests.
BIN = $(CURDIR)/bin
PACKAGES = $(shell dotnet nuget locals global-packages -l | sed 's/^global-packages: //')

all:
	dotnet build src/WelveVel/WelveVel.csproj -o $(BIN)
	dotnet build stubs/WelveVelSetup/WelveVelSetup.csproj -o $(BIN)
	gcc -shared -fPIC -o $(BIN)/libWelveVel.so stubs/WelveVel/WelveVel.c
	gcc -shared -fPIC -o $(BIN)/libskyOfficeReg.so stubs/skyOfficeReg/skyOfficeReg.c

test: all
	dotnet build tests/WelveVel.Tests/WelveVel.Tests.csproj -o tests/out
	WELVEVEL_BIN=$(BIN) LD_LIBRARY_PATH=$(BIN) xvfb-run -a -s "-ac -screen 0 1024x768x24" \
		mono $(PACKAGES)xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/out/WelveVel.Tests.dll -parallel none -noshadow

.PHONY: all test
