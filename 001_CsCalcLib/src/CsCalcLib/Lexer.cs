/*
 * Declares the numbered token kinds for calculator input, and a delegate type taking a char block,
 * an index and a number and returning an int.
 */
namespace CsCalcLib;

public enum Tokens
{
	error=2,EOF=3,VALUE=4,DATE=5,ID=6,UID=7,STRING=8,
	AT=9,SHARP=10,ASSIGN=11,END=12,UNKNOWN=13,PL=14,MI=15,
	MUL=16,DIV=17,MOD=18,BNOT=19,XOR=20,SHL=21,SHR=22,
	AND=23,OR=24,AL=25,AR=26,BL=27,BR=28,UD=29,
	EXP=30,NOT=31,COMMA=32,HV_BNOT=33,HV_MI=34,HV_PL=35,HV_NPN=36,
	HV_FUNC=37,HV_POST_PERCENT=38,HV_POST_FUNC=39
}

public delegate int BlockReader(char[] block, int index, int number);
