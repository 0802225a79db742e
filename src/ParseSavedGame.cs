/*
 * Wraps a ParseObject to expose its "id" and "moveCounter" fields as typed properties. The setters
 * only write into the wrapped object; saving it is left to the caller.
 */
using UnityEngine;
using Parse;

public class ParseSavedGame
{
    ParseObject internalObject;

    public ParseSavedGame(ParseObject o) 
    {
        internalObject = o;            
    }

    public string Identifier
    {
        get
        {
            return internalObject.Get<string>("id");
        }
        set
        {
            internalObject["id"] = value;
        }
    }

    public long MoveCounter 
    {
        get 
        {
            return internalObject.Get<long>("moveCounter");
        }
        set 
        {
            internalObject["moveCounter"] = value;
        }
    }
}
