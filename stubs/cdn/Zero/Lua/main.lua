-- The Lua game's entry: LuaModule calls these functions by name.
import('Game', 'Zero.Plugins.Utils')

function Awake()
    ZLogger.Info('[Lua] Awake')
end

function Start()
    ZLogger.Info('[Lua] Start')
end

function StartGame()
    ZLogger.Info('[Lua] StartGame')
end
