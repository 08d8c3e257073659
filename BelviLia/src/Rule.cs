/*
 * Builds expression trees from postfix rule strings, then evaluates, prints and inspects them.
 * Parse splits the text on whitespace, classifies each token and folds it onto a stack of Rule
 * nodes, with operators popping their operands. Eval walks the tree computing 16-bit values where
 * zero is false, resolving enum values through the FSCItemSource's ItemDef. PrettyPrintInternal
 * passes a priority down the tree so infix text gets parentheses only where needed, and
 * GetReferencedItems yields the names of item nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace BelviLia
{
  /// <summary>
  /// Thrown by FunctionExpression.Eval for every function, as NoSuchVariableException below is by
  /// ItemExpression.Eval for every item, so a rule containing either cannot be evaluated.
  /// </summary>
  public class NoSuchFunctionException : ApplicationException
  {
    public NoSuchFunctionException(string s) : base(s) { }
  }
  public class NoSuchVariableException : ApplicationException
  {
    public NoSuchVariableException(string s) : base(s) { }
  }


  public abstract class Rule
  {
    public abstract short Eval(FSCItemSource env);

    /// <summary>
    /// Comparison and logical results are 1 or 0, while Int16AsBool treats any nonzero value as
    /// true, so "5 2 &amp;&amp;" evaluates to 1.
    /// </summary>
    public static short BoolAsInt16(bool b) { return (short)(b ? 1 : 0); }
    public static bool Int16AsBool(short i) { return (0 != i); }

    /// <summary>
    /// Starts at priority 0, which no operator is below, so the outermost expression is never
    /// wrapped in parentheses.
    /// </summary>
    public string PrettyPrint(FSCItemSource env)
    {
      StringBuilder sb = new StringBuilder();
      PrettyPrintInternal(env, 0, sb);
      return sb.ToString();
    }

    public abstract void PrettyPrintInternal(FSCItemSource env, int priority, StringBuilder sb);

    /// <summary>
    /// Reads postfix notation: "3 4 + 2 *" pushes 3 and 4, + pops them into (3 + 4), 2 is pushed,
    /// and * pops both, giving a tree that evaluates to 14 and prints as "(3 + 4) * 2".
    /// </summary>
    public static Rule Parse(string rule)
    {
      // Only null or "" map to TrueExpression; whitespace-only text yields no tokens, and the
      // final Pop on the empty stack throws InvalidOperationException.
      if ((null == rule) || ("" == rule))
        return new TrueExpression();

      // Tokens must be separated by whitespace: "3+4" is one token, classified as an integer
      // because it starts with a digit, and Int16.Parse then throws FormatException.
      string[] tokens = rule.Split(new string[] { " ", "\t", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
      Stack<Rule> stack = new Stack<Rule>();
      foreach (string s in tokens)
      {
        TokenType tt = ClassifyToken(s);
        Rule r;
        switch (tt)
        {
          case TokenType.Integer:
            // Literals above 32767 make Int16.Parse throw OverflowException; "-5" does not start
            // with a digit, so it becomes an item name, and negation is written with the "_"
            // operator.
            r = new IntegerExpression(Int16.Parse(s));
            break;
          case TokenType.Enum:
            r = new EnumExpression(s);
            break;
          case TokenType.Func:
            // Functions take exactly one argument, the tree on top of the stack; a missing operand
            // here or below makes Pop throw InvalidOperationException.
            r = new FunctionExpression(s, stack.Pop());
            break;
          case TokenType.UnaryOp:
            Rule operand = stack.Pop();
            r = new UnaryExpression(s, operand);
            break;
          case TokenType.BinaryOp:
            // The right operand was pushed last, so it is popped first; swapping these would turn
            // "8 2 -" into 2 - 8.
            Rule right = stack.Pop();
            Rule left = stack.Pop();
            r = new BinaryExpression(s, left, right);
            break;
          case TokenType.Item:
            r = new ItemExpression(s);
            break;
          default:
            throw new ArgumentException(string.Format("Unrecognized token: {0}", s));
        }
        stack.Push(r);
      }
      // If the tokens leave more than one tree, only the last one pushed is returned.
      return stack.Pop();
    }

    private enum TokenType
    {
      Item,
      Enum,
      BinaryOp,
      UnaryOp,
      Func,
      Integer
    };

    /// <summary>
    /// The order of tests decides overlaps: exact operator symbols first, then any token starting
    /// with lower-case "f" is a function and any starting with "e" an enum, so item names cannot
    /// begin with those letters or a digit. RemoveEmptyEntries in Parse keeps every token non-empty
    /// for IsInteger's first-character check.
    /// </summary>
    private static TokenType ClassifyToken(string e)
    {
      if (UnaryExpression.IsUnaryOperator(e))
        return TokenType.UnaryOp;
      if (BinaryExpression.IsBinaryOperator(e))
        return TokenType.BinaryOp;
      if (FunctionExpression.IsFunction(e))
        return TokenType.Func;
      if (EnumExpression.IsEnumerationValue(e))
        return TokenType.Enum;
      if (IntegerExpression.IsInteger(e))
        return TokenType.Integer;
      return TokenType.Item;
    }
    public abstract IEnumerable<string> GetReferencedItems();
  }


  public class BinaryExpression : Rule
  {
    class OpInfo
    {
      public String Symbol;
      public int Priority;
      public BinOpFunc Func;
      public OpInfo(String s, int p, BinOpFunc f) { Symbol = s; Priority = p; Func = f; }
    }
    /// <summary>
    /// Priority only governs printing, with higher binding tighter; evaluation follows the tree
    /// shape. Arithmetic results are cast back to short and wrap in the default unchecked context,
    /// so 200 * 200 gives -25536, and "/" or "%" by zero throws DivideByZeroException.
    /// </summary>
    static OpInfo[] BinaryOps = new OpInfo[]
    {
      new OpInfo("*",     7, delegate(short left, short right) { return (short)(left*right);         } ),
      new OpInfo("/",     7, delegate(short left, short right) { return (short)(left/right);          } ),
      new OpInfo("%",     6, delegate(short left, short right) { return (short)(left%right);          } ),
      new OpInfo("<<",    5, delegate(short left, short right) { return (short)(left<<right);         } ),
      new OpInfo(">>",    5, delegate(short left, short right) { return (short)(left>>right);         } ),
      new OpInfo("+",     4, delegate(short left, short right) { return (short)(left+right);         } ),
      new OpInfo("-",     4, delegate(short left, short right) { return (short)(left-right);          } ),
      new OpInfo("<=",    3, delegate(short left, short right) { return BoolAsInt16(left<=right);     } ),
      new OpInfo(">=",    3, delegate(short left, short right) { return BoolAsInt16(left>=right);     } ),
      new OpInfo("==",    3, delegate(short left, short right) { return BoolAsInt16(left==right);     } ),
      new OpInfo("!=",    3, delegate(short left, short right) { return BoolAsInt16(left!=right);     } ),
      new OpInfo("<",     3, delegate(short left, short right) { return BoolAsInt16(left<right);      } ),
      new OpInfo(">",     3, delegate(short left, short right) { return BoolAsInt16(left>right);      } ),
      new OpInfo("^",     2, delegate(short left, short right) { return (short)(left^right);          } ),
      new OpInfo("|",     2, delegate(short left, short right) { return (short)(left|right);          } ),
      new OpInfo("&",     2, delegate(short left, short right) { return (short)(left&right);          } ),
      new OpInfo("&&",    1, delegate(short left, short right) { return BoolAsInt16(Int16AsBool(left) && Int16AsBool(right));  } ),
      new OpInfo("||",    1, delegate(short left, short right) { return BoolAsInt16(Int16AsBool(left) || Int16AsBool(right));  } ),
    };

    private delegate short BinOpFunc(short left, short right);

    public static bool IsBinaryOperator(string op)
    {
      return (-1 != GetOpInfoIndex(op));
    }
    private static int GetOpInfoIndex(string op)
    {
      return Array.FindIndex(BinaryOps, delegate(OpInfo oi) { return oi.Symbol == op; } );
    }

    private OpInfo Info;
    private Rule Left;
    private Rule Right;

    public BinaryExpression(string op, Rule left, Rule right)
    {
      // The op must be a listed symbol, since index -1 would throw IndexOutOfRangeException; Parse
      // only calls this after IsBinaryOperator.
      Info = BinaryOps[GetOpInfoIndex(op)];
      Left = left;
      Right = right;
    }

    public override short Eval(FSCItemSource env)
    {
      // Both sides are evaluated, left then right, before the operator runs, so && and || do not
      // short-circuit and a throwing right side fails the whole expression.
      return Info.Func(Left.Eval(env), Right.Eval(env));
    }

    public override void PrettyPrintInternal(FSCItemSource env, int priority, StringBuilder sb)
    {
      // The left child gets this operator's own priority and the right child one more, so an
      // equal-priority right child is printed in parentheses. "a b c - -" prints as "a - (b - c)".
      bool needParen = Info.Priority < priority;
      if (needParen)
        sb.Append('(');
      Left.PrettyPrintInternal(env, Info.Priority, sb);
      sb.Append(' ' + Info.Symbol + ' ');
      Right.PrettyPrintInternal(env, Info.Priority + 1, sb);
      if (needParen)
        sb.Append(')');
    }

    /// <summary>
    /// Yields the left names, then the right, with duplicates kept, so "a a +" yields a twice.
    /// </summary>
    public override IEnumerable<string> GetReferencedItems()
    {
      foreach (string s in Left.GetReferencedItems())
        yield return s;
      foreach (string s in Right.GetReferencedItems())
        yield return s;
    }
  }

  public class UnaryExpression : Rule
  {
    class OpInfo
    {
      public String Symbol;
      public int Priority;
      public UnOp Func;
      public OpInfo(String s, int p, UnOp f) { Symbol = s; Priority = p; Func = f; }
    }
    /// <summary>
    /// Every unary operator has priority 8, above all binary ones; "_" is used for negation because
    /// "-" is already the binary minus.
    /// </summary>
    static OpInfo[] UnaryOps = new OpInfo[]
    {
      new OpInfo("_", 8, delegate(short arg) { return (short)(-arg);       } ),
      new OpInfo("!", 8, delegate(short arg) { return BoolAsInt16(!Int16AsBool(arg)); } ),
      new OpInfo("~", 8, delegate(short arg) { return (short)~arg; } ),
    };

    private delegate short UnOp(short arg);

    private OpInfo Info;
    private Rule Arg;

    public UnaryExpression(string op, Rule arg)
    {
      Info = UnaryOps[GetOpInfoIndex(op)];
      Arg = arg;
    }

    public static bool IsUnaryOperator(string op)
    {
      return (-1 != GetOpInfoIndex(op));
    }
    private static int GetOpInfoIndex(string op)
    {
      return Array.FindIndex(UnaryOps, delegate(OpInfo oi) { return oi.Symbol == op; } );
    }

    public override short Eval(FSCItemSource env)
    {
      return Info.Func(Arg.Eval(env));
    }

    public override void PrettyPrintInternal(FSCItemSource env, int priority, StringBuilder sb)
    {
      bool needParen = Info.Priority < priority;
      if (needParen)
        sb.Append('(');
      if ("_" == Info.Symbol)
        sb.Append('-');
      else
        sb.Append(Info.Symbol);
      // The argument gets priority 8, so any binary argument is parenthesised: "3 4 + _" prints as
      // "-(3 + 4)", while a nested unary prints without them.
      Arg.PrettyPrintInternal(env, Info.Priority, sb);
      if (needParen)
        sb.Append(')');
    }
    public override IEnumerable<string> GetReferencedItems()
    {
      foreach (string s in Arg.GetReferencedItems())
        yield return s;
    }
  }

  public class EnumExpression : Rule
  {
    private string Ident;

    public EnumExpression(string ident)
    {
      Ident = ident;
    }
    public override short Eval(FSCItemSource env)
    {
      return (short)env.ItemDef.GetEnumByIdentifier(Ident).Value;
    }
    public static bool IsEnumerationValue(string ev)
    {
      return ev.StartsWith("e");
    }

    public override void PrettyPrintInternal(FSCItemSource env, int priority, StringBuilder sb)
    {
      FSCEnum fe = env.ItemDef.GetEnumByIdentifier(Ident);
      // A non-empty description is printed in double quotes; otherwise the enum's name is printed
      // bare.
      if (fe.Description != string.Empty)
      {
        sb.Append('"');
        sb.Append(fe.Description);
        sb.Append('"');
      }
      else
        sb.Append(fe.Name);
    }

    public override IEnumerable<string> GetReferencedItems()
    {
      yield break; // enumerate no items
    }
  }
  /// <summary>
  /// A named item; it is printed by name and reported by GetReferencedItems so callers can fetch it.
  /// </summary>
  public class ItemExpression : Rule
  {
    private string Ident;

    public ItemExpression(string ident)
    {
      Ident = ident;
    }
    public override short Eval(FSCItemSource env)
    {
      // Items carry no value a rule can evaluate, so Eval always throws, as functions do.
      throw new NoSuchVariableException(string.Format("The Rule item {0} has no value to evaluate", Ident));
    }

    public override void PrettyPrintInternal(FSCItemSource env, int priority, StringBuilder sb)
    {
      sb.Append(Ident);
    }

    public override IEnumerable<string> GetReferencedItems()
    {
      // This is the only node kind that yields a name, so a tree lists exactly its item tokens, in
      // left-to-right order.
      yield return Ident;
    }
  }
  public class FunctionExpression : Rule
  {
    private string Func;
    private Rule Arg;

    public FunctionExpression(string func, Rule arg)
    {
      Func = func;
      Arg = arg;
    }
    public static bool IsFunction(string sFunc)
    {
      return sFunc.StartsWith("f");
    }
    /// <summary>
    /// Every function name fails here, whatever its argument, and the argument is not evaluated.
    /// </summary>
    public override short Eval(FSCItemSource env)
    {
      throw new NoSuchFunctionException(string.Format("The Rule function {0} is not implemented", Func));
    }

    public override void PrettyPrintInternal(FSCItemSource env, int priority, StringBuilder sb)
    {
      sb.Append(Func);
      sb.Append('(');
      // The argument is printed at priority 0 because the call's own parentheses already delimit
      // it.
      Arg.PrettyPrintInternal(env, 0, sb);
      sb.Append(')');
    }
    public override IEnumerable<string> GetReferencedItems()
    {
      foreach (string s in Arg.GetReferencedItems())
        yield return s;
    }
  }


  public class IntegerExpression : Rule
  {
    short Int;

    public IntegerExpression(short i) { Int = i; }
    /// <summary>
    /// Looks only at the first character, so "12x" counts as an integer and Int16.Parse in Parse
    /// throws FormatException.
    /// </summary>
    public static bool IsInteger(string i) { return char.IsDigit(i[0]); }
    public override short Eval(FSCItemSource env)
    {
      return Int;
    }

    public override void PrettyPrintInternal(FSCItemSource env, int priority, StringBuilder sb)
    {
      sb.Append(Int);
    }
    public override IEnumerable<string> GetReferencedItems()
    {
      yield break; // enumerate no items
    }
  }

  /// <summary>
  /// Result of parsing a null or empty rule: it evaluates to 1 without touching env and prints a
  /// fixed phrase.
  /// </summary>
  public class TrueExpression : Rule
  {
    public override short Eval(FSCItemSource env)
    {
      return 1;
    }

    public override void PrettyPrintInternal(FSCItemSource env, int priority, StringBuilder sb)
    {
      sb.Append("Always true");
    }
    public override IEnumerable<string> GetReferencedItems()
    {
      yield break; // enumerate no items
    }
  }
}
