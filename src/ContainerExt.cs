using HarmonyLib;
using System.Linq;
using UnityEngine;

namespace QuickStack {
    /// <summary>
    /// Pairs a container with its ZNetView. The request goes to the chest owner, and the answer
    /// comes back to the requester through QuickStackResponse.
    /// </summary>
    class ContainerExt {
        public ContainerExt(Container container, ZNetView m_nview) {
            this.container = container;
            this.m_nview = m_nview;
        }

        public void Register() {
            // Without a ZDO the view is not networked, so no handlers are registered. Unregister
            // does not repeat this check.
            if (m_nview == null || m_nview.GetZDO() == null) {
                return;
            }
            m_nview.Register<long>("RequestQuickStack", RPC_RequestQuickStack);
            m_nview.Register<long, bool>("QuickStackResponse", RPC_QuickStackResponse);
        }

        public void Unregister() {
            m_nview.Unregister("RequestQuickStack");
            m_nview.Unregister("QuickStackResponse");
        }

        public void InvokeStackToThis(long playerID) {
            m_nview.InvokeRPC("RequestQuickStack", playerID);
        }

        public void RPC_RequestQuickStack(long uid, long playerID) {
            ZLog.Log($"Player {uid} wants to quickstack to {container.gameObject.name}   im: {ZDOMan.instance.GetMyID()}");

            // Only the owner decides. Any other instance that receives the request logs it and
            // returns.
            if (!m_nview.IsOwner()) {
                ZLog.Log($"  but im not the owner");
                return;
            }

            // In vanilla, async operations prevent two different players from accessing a chest
            // in use by splitting operations in at least 4 uninterruptible parts: as such, request
            // and response messages are needed, instead of doing the transfer atomically in RPC_RequestQuickStack,
            // since that would require an immediate answer from the chest owner's game.

            if (container.IsInUse() || (container.m_wagon && container.m_wagon.InUse())) {
                if (uid != ZNet.instance.GetUID()) {
                    ZLog.Log($"  in use");
                    m_nview.InvokeRPC(uid, "QuickStackResponse", playerID, false);
                    return;
                }
                // in case we are the host, let the transfer go through: we know no one else can access the chest atm.
                // The same can happen in the client-side logic below.
            }

            if (!ReversePatches.CheckAccess(container, playerID)) {
                ZLog.Log("  not yours");
                m_nview.InvokeRPC(uid, "QuickStackResponse", playerID, false);
                return;
            }

            // We need to update the chest's owner BEFORE we move the items, since there isn't
            // any transfer of ownership callbacks we could use - the game manually deals with
            // ownership swapping.
            ZDOMan.instance.ForceSendZDO(uid, m_nview.GetZDO().m_uid);
            // Ownership passes to the requester before the granted answer is sent, so the
            // requester's Save below runs as owner.
            m_nview.GetZDO().SetOwner(uid);
            m_nview.InvokeRPC(uid, "QuickStackResponse", playerID, true);
        }

        public void RPC_QuickStackResponse(long uid, long playerID, bool granted) {
            // Answers meant for other players are ignored. The QuickStackRequests entry for
            // playerID must already exist.
            if (!Player.m_localPlayer || Player.m_localPlayer.GetPlayerID() != playerID) {
                return;
            }
            QuickStackRequest request = QuickStackPlugin.QuickStackRequests[playerID];
            // Granted and denied answers both count down, so every answering chest moves the run
            // toward completion.
            request.requestsToComplete--;

            if (granted) {
                // The in-use flag covers both the item move and the save.
                container.SetInUse(true);
                request.movedCount += QuickStackPlugin.StackItems(Player.m_localPlayer.GetInventory(), container.GetInventory());
                ReversePatches.Save(container);
                container.SetInUse(false);
            }
            else {
                request.inaccessibleCount++;
            }

            // "< 1" rather than "== 0" so the run still finishes if the counter drops below zero.
            if (request.requestsToComplete < 1) {
                // the last chest finishes the entire operation
                QuickStackPlugin.FinishStackToMany(playerID);
            }
        }

        internal Container container;
        private ZNetView m_nview;
    }
}
