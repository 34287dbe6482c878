// The game names the framework's classes both as TorvaRa.X and as plain X.
global using TorvaRa;
