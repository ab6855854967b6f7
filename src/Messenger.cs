using System;
using System.Collections.Generic;

/// <summary>
/// Static event bus keyed by event name. Listeners are kept per name and called in the order they
/// were added; an event with no listener is dropped.
/// </summary>
public static class Messenger {
	private static Dictionary<string, Delegate> _events = new Dictionary<string, Delegate>();

	public static void AddListener( string eventName, Action handler ) {
		Add( eventName, handler );
	}

	public static void RemoveListener( string eventName, Action handler ) {
		Remove( eventName, handler );
	}

	public static void DispatchEvent( string eventName ) {
		// A listener added with other arguments than the dispatch does not match and is not called.
		Action handler = Get( eventName ) as Action;
		if( handler != null ) {
			handler();
		}
	}

	public static void DispatchEvent<T>( string eventName, T arg ) {
		Action<T> handler = Get( eventName ) as Action<T>;
		if( handler != null ) {
			handler( arg );
		}
	}

	public static void DispatchEvent<T, U>( string eventName, T arg1, U arg2 ) {
		Action<T, U> handler = Get( eventName ) as Action<T, U>;
		if( handler != null ) {
			handler( arg1, arg2 );
		}
	}

	private static void Add( string eventName, Delegate handler ) {
		Delegate d;
		_events.TryGetValue( eventName, out d );
		_events[eventName] = Delegate.Combine( d, handler );
	}

	private static void Remove( string eventName, Delegate handler ) {
		Delegate d;
		if( _events.TryGetValue( eventName, out d ) ) {
			d = Delegate.Remove( d, handler );
			if( d == null ) {
				_events.Remove( eventName );
			} else {
				_events[eventName] = d;
			}
		}
	}

	private static Delegate Get( string eventName ) {
		Delegate d;
		_events.TryGetValue( eventName, out d );
		return d;
	}
}
