@echo off
rem Amostra: BAT de actualização dos postos, que o actualizador corrige para a versão instalada.
xcopy \\SERVIDOR\GIS\GWConceito.txt C:\GIS\ /Y
xcopy \\SERVIDOR\GIS\*.DLL C:\GIS\ /Y
