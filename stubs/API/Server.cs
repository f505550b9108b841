// Stand-in of the game's server API: only what the mods call.
using StandIn;
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    public interface ICoreServerAPI : ICoreAPI
    {
        NetworkAPI Network { get; }
    }

    public interface IServerNetworkChannel : INetworkChannel
    {
        void SendPacket<T>(T message, params IServerPlayer[] players);
    }

    public interface IServerPlayer : IPlayer
    {
        void SendIngameError(string code, string message = null);
        void SendMessage(int groupId, string message, EnumChatType chatType, string data = null);
    }
}
