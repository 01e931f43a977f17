namespace LitJson
{
    enum ParserToken {
        // Lexer tokens
        None   = System.Char.MaxValue + 1,
        Number,
        True,
        False,
        Null,
        CharSeq,
        Char,

        // Parser Rules
        Text,
        Object,
        ObjectPrime,
        Pair,
        PairRest,
        Array,
        ArrayPrime,
        Value,
        ValueRest,
        String,

        // End of Input
        End,

        // The empty rule
        Epsilon
    }
}
