# Сборка, тесты и запуск GsmReader с имитатором модема (stubs/)
CONFIG = Debug
OUT = src/GsmReader/bin/$(CONFIG)/net48
TEST_OUT = tests/GsmReader.Tests/bin/$(CONFIG)/net48
SHIM = $(CURDIR)/stubs/bin/ptyshim.so
PORT = /dev/ttyUSB9

.PHONY: build test run

build:
	dotnet build tests/GsmReader.Tests -c $(CONFIG)
	mkdir -p stubs/bin
	gcc -shared -fPIC -o $(SHIM) stubs/ptyshim.c -ldl
	gcc -shared -fPIC -o $(OUT)/libqdl-dll.so stubs/qdl-dll.c
	cp $(OUT)/libqdl-dll.so $(TEST_OUT)/

test: build
	LD_PRELOAD=$(SHIM) dotnet test tests/GsmReader.Tests -c $(CONFIG) --no-build

run: build
	python3 stubs/modem_sim.py $(PORT) stubs/scenario.json & sim=$$!; \
	sleep 1; LD_PRELOAD=$(SHIM) mono $(OUT)/GsmReader.exe; \
	kill $$sim
