/*
 * Tracks pending replies, refused chests and moved item count.
 */
namespace QuickStack {
    class QuickStackRequest {
        public int requestsToComplete;
        public int inaccessibleCount;
        public int movedCount;
    }
}
