@echo off
rem Stand-in for the game StarVoyage 1.0 (game 101, patch 1), a green game that the client starts where it downloaded it.
echo StarVoyage 1.0: the StoreServer's stand-in game runs.
pause
