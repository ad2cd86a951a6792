// Gex_Info is Module_Info under another name: DBParser fills both alike from the same localized building entries.
global using Gex_Info = stationGrid.Module_Info;
