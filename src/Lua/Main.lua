function Main()
	require "base.game.main"
end

function OnApplicationPause()
end

function OnApplicationActive()
end
