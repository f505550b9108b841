// Stand-in of the game's client API: only what the mods call.
using System;
using StandIn;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public interface ICoreClientAPI : ICoreAPI
    {
        NetworkAPI Network { get; }
    }

    public interface IClientNetworkChannel : INetworkChannel
    {
        void SetMessageHandler<T>(Action<T> handler);
    }

    public interface IClientWorldAccessor : IWorldAccessor { }
}
