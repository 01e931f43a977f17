// Stand-in for Microsoft.Expression.Drawing.dll, the Blend SDK's shapes library (outside code no
// package registry serves). EPPlus calls none of it; App.CheckLaunchable only requires the file
// beside EPPlus.exe, so this assembly is empty.
