// Stand-in for WaterTrans.TypeLoader.dll, the font loader the Tategaki vertical-text library uses
// (outside code no package registry serves). EPPlus calls none of it; App.CheckLaunchable only
// requires the file beside EPPlus.exe, so this assembly is empty.
