/*
 * Holds one message: an action string and a values payload typed dynamically, resolved at runtime.
 */
namespace Stratosphere
{
    class PubSubMessage
    {
        public string action { get; set; }
        public dynamic values { get; set; }
    }
}
