/*
 * Base for named resource streams: subclasses supply the Reader stream, and the name given at
 * construction stays fixed.
 */
using System;
using System.IO;

namespace Dorlalix.Fore.Lexer
{
  public abstract class AbstractResourceStream : IResStream
  {
    private String name;
    
    public abstract Stream Reader { get; }
    public String Name
    {
      get { return name; }
    }

    protected AbstractResourceStream(String name)
    {
      this.name = name;
    }
  }
}
