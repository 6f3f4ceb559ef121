-- TARS export script. The TARS Control Panel copies it into Config\Export, where Export.lua
-- loads it, and writes these settings: whether exporting was on before TARS was installed, and
-- the address that the TARS plugin listens on.
exportWasEnabled = false
tarsHost = "0.0.0.0"
tarsPort = 48101

dofile("./TARS/tarsexporter.luac")
dofile("./TARS/tarscore.luac")
