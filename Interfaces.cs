/*
 * Declares a choice-state source, a resettable state with readiness and value, a refresh hook, and
 * key and index callbacks.
 */
using System.Windows.Forms;

internal interface IChoiceSource
	{

	IChoiceState GetState();

	}

internal interface IChoiceState
	{
	void Reset();
	bool IsReady();
	object GetValue();

	}

internal interface IRefreshable
	{
	void Refresh();
	}

public delegate void KeyPressHandler(KeyEventArgs e);

public delegate void IndexChangedHandler(int value);

public delegate void IndexHandler(int index);
