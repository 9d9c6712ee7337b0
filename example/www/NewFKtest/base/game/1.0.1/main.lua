local cjson = require "cjson"
local curve = DSAnimationCurve.New()
print("Lua game started: " .. tostring(curve) .. ", " .. cjson.encode({ room = 1 }))
