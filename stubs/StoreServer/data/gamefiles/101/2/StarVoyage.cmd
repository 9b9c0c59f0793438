@echo off
rem Stand-in for the game StarVoyage 1.1 (game 101, patch 2), a green game that the client starts where it downloaded it.
echo StarVoyage 1.1: the StoreServer's stand-in game runs.
pause
