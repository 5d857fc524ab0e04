/*
 * The grammar of dorritia (gppg). Its rules number exactly as the cases of Parser.Actions.cs's DoAction,
 * which stays as it is: a rule has an action block here exactly where DoAction has a case, and the
 * mid-rule blocks stand where DoAction's mid-rule cases run. Only the tables that gppg builds from
 * this file are used, as Parser.Tables.cs (see README.md: they are generated with
 *   gppg /gplex /no-lines /out:dorritia.Parser.cs dorritia.y
 * and the static constructor and ScanBase are kept from that output).
 * The tokens are declared in Tokens.cs's order, so their numbers are Tokens.cs's.
 */
%namespace dorritia
%parsertype Parser
%visibility public
%YYSTYPE ValueType
%tokentype Tokens
%start script

%token ID DVAL NUMBER STRING FSTRING COMMAND ENVID REGEX PATH
%token Value Variable Function ARRAY TYPE PSYNTAX DALLVAL DVALCOUNT
%token IMPORT SIMPORT
%token TBOOL TINTEGER TNUMBER TSTRING TPATH TREGEX TARRAY THASH TVAR
%token TCLASS TSTATIC TTRUE TFALSE TTHIS TBASE TNULL TWILDARRAY
%token TFUNCTION TPROPERTY TGETTER TSETTER
%token TFOR TFOREACH TDO TWHILE TLOOP TIF TELSE TBREAK TCONTINUE
%token TRETURN TYIELD TSWITCH TCASE TDEFAULT TNEW TCONSTRUCTOR
%token TFORDIRS TFORDIR
%token DOT3 TDOL COMMA DOT COLON END SHARP QUESTION QUESTION2 TAL VCOMMAND
%token PL MI MUL DIV MOD XOR AND OR NOT BNOT
%token ASSIGN PL_EQ MI_EQ MUL_EQ DIV_EQ MOD_EQ XOR_EQ OR_EQ AND_EQ
%token PL2 MI2 CAND COR EQ NE GT GE LT LE
%token AL RAL HAL AR BL HBL BR DCL NCL CL CR ARROW
%token TIN TMATCH HV_VCOMMAND SHR_EQ SHL_EQ ISTYPE SHR SHL
%token HV_CAST HV_BNOT HV_NOT HV_MI HV_PL HV_BDEC HV_BINC HV_ADEC HV_AINC
%token HV_NEW HV_DOT HV_SCOPY HV_SCOPYSTDOUT HV_FUNC HV_ARRY
%token NEW_ARRAY DOL_INDEXER

%right ASSIGN PL_EQ MI_EQ MUL_EQ DIV_EQ MOD_EQ XOR_EQ OR_EQ AND_EQ SHR_EQ SHL_EQ
%right QUESTION COLON
%right QUESTION2
%left COR
%left CAND
%left OR
%left XOR
%left AND
%left EQ NE
%left LT LE GT GE ISTYPE TIN TMATCH
%left SHL SHR
%left PL MI
%left MUL DIV MOD
%right HV_CAST HV_MI HV_PL HV_NOT HV_BNOT HV_BINC HV_BDEC HV_VCOMMAND HV_NEW
%left HV_AINC HV_ADEC PL2 MI2
%left HV_DOT
%left DOT AL BL

%%

script
	: code                                                      { }
	| SHARP expr END                                            { }
	;

code
	: primarycode                                               { }
	| code primarycode                                          { }
	| code error END                                            { }
	;

primarycode
	: statement                                                 { }
	| definefunction                                            { }
	;

statement
	: ifthen
	;

ifelse
	: ifthen TELSE
	;

primarycode
	: PSYNTAX ID                                                { }
	| error                                                     { }
	;

block
	: CL { } blockcode CR                                       { }
	;

statement
	: exprs END                                                 { }
	| block                                                     { }
	;

ifthen
	: TIF group { } statement                                   { }
	;

statement
	: ifelse statement                                          { }
	| TWHILE group { } statement                                { }
	| TDO { } statement TWHILE group END                        { }
	| TLOOP AL vr loopexprs AR { } statement                    { }
	| TFOR AL { } exprs END optexpr END exprs AR { } statement  { }
	| TFOREACH AL { } vr TIN expr AR { } statement              { }
	| TFORDIR AL { } ID COLON expr COMMA expr AR { } statement  { }
	| TFORDIRS AL { } ID COLON expr AR { } statement            { }
	| TSWITCH group { } block                                   { }
	| TCASE expr COLON                                          { }
	| TMATCH { } expr COLON                                     { }
	| TDEFAULT COLON                                            { }
	| TBREAK END                                                { }
	| TCONTINUE END                                             { }
	| TRETURN expr END                                          { }
	| TRETURN END                                               { }
	| TYIELD expr END                                           { }
	| classdefine                                               { }
	| error CR                                                  { }
	;

blockcode
	: blockstatement                                            { }
	| blockcode blockstatement                                  { }
	;

blockstatement
	: END                                                       { }
	| statement                                                 { }
	;

type
	: TBOOL                                                     { }
	| TINTEGER                                                  { }
	| TNUMBER                                                   { }
	| TSTRING                                                   { }
	| TPATH                                                     { }
	| TREGEX                                                    { }
	| TARRAY                                                    { }
	| THASH                                                     { }
	| TFUNCTION                                                 { }
	| TVAR                                                      { }
	| TYPE                                                      { }
	;

definefunction
	: TFUNCTION ID AL vrds AR { } block                         { }
	;

lambda
	: TFUNCTION AL vrds AR { } block                            { }
	;

lambda2
	: RAL vrs ARROW { } block                                   { }
	;

funcarg
	: ID                                                        { }
	| ID ASSIGN expr                                            { }
	| DOT3 ID                                                   { }
	;

vr
	: ID                                                        { }
	| DOT3 ID                                                   { }
	;

vrds
	:                                                           { }
	| funcarg                                                   { }
	| vrds COMMA funcarg                                        { }
	;

vrs
	:                                                           { }
	| vr                                                        { }
	| vrs COMMA vr                                              { }
	;

property
	: TPROPERTY ID CL { } accessors CR                          { }
	;

accessors
	: accessor
	| accessors accessor
	;

accessor
	: TGETTER { } block                                         { }
	| TSETTER { } block                                         { }
	;

definevar
	: TVAR ID                                                   { }
	| TVAR ID ASSIGN expr                                       { }
	;

exprs
	:                                                           { }
	| expr                                                      { }
	| exprs COMMA expr                                          { }
	;

primary
	: BL elems BR                                               { }
	;

elems
	:                                                           { }
	| elems COMMA                                               { }
	| expr                                                      { }
	| elems COMMA expr                                          { }
	;

primary
	: BL error BR                                               { }
	| BL elems error BR                                         { }
	;

classdefine
	: TCLASS ID CL { } classbody CR                             { }
	| TCLASS ID COLON ID CL { } classbody CR                    { }
	;

classbody
	:
	| classmembers
	;

classmembers
	: classmember
	| classmembers classmember
	;

classmember
	: TCONSTRUCTOR AL vrs AR { } block                          { }
	| ID ASSIGN expr END                                        { }
	| TSTATIC ID ASSIGN expr END                                { }
	| definefunction                                            { }
	| TSTATIC definefunction                                    { }
	| property                                                  { }
	| error END                                                 { }
	| TSTATIC error END                                         { }
	;

hashexpr
	: NCL { } hashbody CR                                       { }
	| NCL CR                                                    { }
	;

hashbody
	: hashelems
	| hashelems COMMA
	;

hashelems
	: hashelem
	| hashelems COMMA hashelem
	;

hashelem
	: ID COLON expr                                             { }
	| STRING COLON expr                                         { }
	;

hashexpr
	: NCL error CR                                              { }
	;

hashelem
	: ID error                                                  { }
	;

tupleassign
	: TVAR BL tplasgs BR ASSIGN expr                            { }
	;

tplasgs
	:                                                           { }
	| tplelem                                                   { }
	| tplasgs COMMA tplelem                                     { }
	;

tplelem
	: ID                                                        { }
	| ID BL expr BR                                             { }
	| ID TWILDARRAY                                             { }
	| MUL                                                       { }
	| TWILDARRAY                                                { }
	;

primary
	: NUMBER                                                    { }
	| STRING                                                    { }
	| FSTRING                                                   { }
	| REGEX                                                     { }
	| TDOL                                                      { }
	| DVAL                                                      { }
	| DALLVAL                                                   { }
	| DVALCOUNT                                                 { }
	| HBL expr BR                                               { }
	| DOL_INDEXER expr BR                                       { }
	| TTRUE                                                     { }
	| TFALSE                                                    { }
	| TNULL                                                     { }
	| TTHIS                                                     { }
	| PATH                                                      { }
	| ENVID                                                     { }
	| group                                                     { }
	| ID                                                        { }
	| DCL ID                                                    { }
	;

expr
	: expr BL expr BR                                           { }
	| expr DOT ID %prec HV_DOT                                  { }
	;

primary
	: TYPE DOT ID %prec HV_DOT                                  { }
	;

expr
	: expr AL args AR                                           { }
	| expr DOT ID AL args AR                                    { }
	;

primary
	: TBASE DOT ID AL args AR                                   { }
	| TYPE DOT ID AL args AR                                    { }
	| TNEW type AL args AR                                      { }
	| TNEW primary AL args AR                                   { }
	;

args
	:                                                           { }
	| arglist                                                   { }
	;

arglist
	: expr                                                      { }
	| arglist COMMA expr                                        { }
	;

optexpr
	:                                                           { }
	| expr                                                      { }
	;

loopexprs
	: COLON expr                                                { }
	| COLON expr COMMA expr                                     { }
	;

primary
	: lambda2                                                   { }
	| definevar                                                 { }
	| hashexpr                                                  { }
	| lambda                                                    { }
	| tupleassign                                               { }
	| COMMAND                                                   { }
	;

expr
	: VCOMMAND expr %prec HV_VCOMMAND                           { }
	| expr PL2 %prec HV_AINC                                    { }
	| expr MI2 %prec HV_ADEC                                    { }
	| PL2 expr %prec HV_BINC                                    { }
	| MI2 expr %prec HV_BDEC                                    { }
	| TAL type AR expr %prec HV_CAST                            { }
	| MI expr %prec HV_MI                                       { }
	| NOT expr %prec HV_NOT                                     { }
	| BNOT expr %prec HV_BNOT                                   { }
	| expr MUL expr                                             { }
	| expr DIV expr                                             { }
	| expr MOD expr                                             { }
	| expr PL expr                                              { }
	| expr MI expr                                              { }
	| expr LT expr                                              { }
	| expr LE expr                                              { }
	| expr GT expr                                              { }
	| expr GE expr                                              { }
	| expr ISTYPE type                                          { }
	| expr EQ expr                                              { }
	| expr NE expr                                              { }
	| expr AND expr                                             { }
	| expr XOR expr                                             { }
	| expr OR expr                                              { }
	| expr SHL expr                                             { }
	| expr SHR expr                                             { }
	| expr CAND expr                                            { }
	| expr COR expr                                             { }
	| expr TIN expr                                             { }
	| expr TMATCH expr                                          { }
	| ID ASSIGN expr                                            { }
	| DCL ID ASSIGN expr                                        { }
	| expr ASSIGN expr                                          { }
	| expr MUL_EQ expr                                          { }
	| expr DIV_EQ expr                                          { }
	| expr MOD_EQ expr                                          { }
	| expr PL_EQ expr                                           { }
	| expr MI_EQ expr                                           { }
	| expr AND_EQ expr                                          { }
	| expr OR_EQ expr                                           { }
	| expr XOR_EQ expr                                          { }
	| expr SHL_EQ expr                                          { }
	| expr SHR_EQ expr                                          { }
	| expr QUESTION2 expr                                       { }
	| expr QUESTION expr COLON expr                             { }
	| primary                                                   { }
	;

group
	: AL expr AR                                                { }
	;

%%
