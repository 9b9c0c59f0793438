@echo off
rem Stand-in for the client's setup program that the StoreServer offers as its update (data/client.json).
echo seldanix 1.0.0 setup: the StoreServer's stand-in update package, nothing to install.
pause
