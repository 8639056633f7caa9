/*
 * Filter text of the query APIs, e.g. "name=db01|db02 and not (state=OK or healthScore < 50)".
 * Regenerate the C# files in Generated/ with Debian's antlr4 (tool 4.7.2), from this folder:
 *   antlr4 -Dlanguage=CSharp -visitor -no-listener -package Core.Filter.Generated -o Generated Filter.g4
 * and rename Generated/FilterVisitor.cs to IFilterVisitor.cs.
 * FilterBaseVisitor.cs is kept as shipped.
 */
grammar Filter;

// A malformed filter is refused rather than repaired.
@parser::members {
    public override void NotifyErrorListeners(IToken offendingToken, string msg, RecognitionException e) =>
        throw new InvalidFilterException("Filter is malformed: " + msg + ".");
}

@lexer::members {
    public override void NotifyListeners(LexerNoViableAltException e) =>
        throw new InvalidFilterException("Filter is malformed: unexpected character at " + e.StartIndex + ".");
}

parse
    : expression EOF
    ;

// Earlier alternatives bind tighter: "and" before "or".
expression
    : LPAREN expression RPAREN                  # ParenExpression
    | NOT LPAREN expression RPAREN              # NotParenExpression
    | predicate                                 # Comparison
    | NOT property                              # NotBooleanProperty
    | property                                  # BooleanProperty
    | expression op=AND expression              # BinaryExpression
    | expression op=OR expression               # BinaryExpression
    ;

predicate
    : property op=(EQ | NE | GE | GT | LE | LT | CONTAINS) value    # PropertyComparison
    ;

// Several values separated by '|' match any of them.
value
    : (IDENTIFIER | VALUE) (PIPE (IDENTIFIER | VALUE))*
    ;

property
    : IDENTIFIER
    ;

AND      : [aA] [nN] [dD];
OR       : [oO] [rR];
NOT      : [nN] [oO] [tT];
CONTAINS : '=@';
EQ       : '=';
NE       : '!=';
GE       : '>=';
GT       : '>';
LE       : '<=';
LT       : '<';
LPAREN   : '(';
RPAREN   : ')';
PIPE     : '|';

// A property path such as "customer.name".
IDENTIFIER : NAME ('.' NAME)*;
fragment NAME : [a-zA-Z_] [a-zA-Z_0-9]*;

// Values are unquoted and end at white space, parentheses, '|' or an operator character.
VALUE : ~[ \t\r\n()|=!<>]+;

WS : [ \t\r\n]+ -> skip;
