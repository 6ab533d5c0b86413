/*
 * Holds the state a lexer's finite-state machine carries between steps; Return starts false.
 */
namespace WelroRa.URIResource
{
    /// <summary>
    /// 有限状态机上下文
    /// </summary>
    class FsmContext
    {
        public FsmContext() { this.Return = false; }
        public bool Return;
        public int NextState;
        public Lexer L;
        public int StateStack;
    }
}
