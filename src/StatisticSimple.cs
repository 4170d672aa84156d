/*
 * Holds a value together with its base and its previous current value, and lets callers step back
 * to either. Example with base 10: setting Current to 12 makes Last 10; ResetToLast swaps to
 * current 10, last 12, and a second call swaps back.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class StatisticSimple<T>
{
    private T _current;
	private T _base;
	private T _last;

	public StatisticSimple( T starting_value ) {
		_last = _current = _base = (T)starting_value;
	}

    public StatisticSimple( SerializationInfo info, StreamingContext context) 
    {
        Type targetType = typeof(T);

        // rebuild structure
        _current = (T)info.GetValue( "_current", targetType );
        _base    = (T)info.GetValue( "_base",    targetType );
        _last    = (T)info.GetValue( "_last",    targetType );
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context) 
    {
        Type targetType = typeof(T);

        info.AddValue( "_current", _current, targetType );
        info.AddValue( "_base",    _base,    targetType );
        info.AddValue( "_last",    _last,    targetType );
        
    }

    public T Current
    {
        get { return _current; }
        // Every assignment, even of an equal value, moves the old current into last.
        set 
        {
            _last = _current;
            _current = value;
        }
    }

    public T Base
    {
        get { return _base; }
        set { _base = value; }
    }

    public T Last
    {
        get { return _last; }
    }

    public void ResetToLast()
    {
        // Equal values return early, leaving last unchanged.
        if( _current.Equals( _last) == true )
            return;

        T temp   = _current;
        _current = _last;
        _last    = temp;

    }

    /// <summary>
    /// Base itself is left alone and the replaced current goes to last: from current 12, base 10,
    /// the result is current 10, last 12.
    /// </summary>
    public void ResetToBase()
    {
        if( _current.Equals( _base) == true )
            return;

        T temp = _current;
        _current = _base;
        _last    = temp;
    }
}
