@echo off
rem Stand-in for the installer of RiverTown (game 102, patch 1). The client runs it from the game's
rem download folder Download\Game\RiverTown; it writes the game's start file RiverTown.cmd into
rem Programs\RiverTown of the client's folder, where 102.ini's installPath and exe say.
for %%i in ("%~dp0..\..\..\Programs\RiverTown") do set "dir=%%~fi"
if not exist "%dir%" mkdir "%dir%"
(
echo @echo off
echo if "%%~1"=="/revoke" exit /b 0
echo echo RiverTown 1.0: the StoreServer's stand-in game runs.
echo pause
) > "%dir%\RiverTown.cmd"
echo RiverTown setup: the StoreServer's stand-in installer put RiverTown.cmd into %dir%.
pause
