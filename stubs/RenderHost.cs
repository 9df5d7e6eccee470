// Stand-in for the native 3D renderer (RenderHost) that CardBoardView.OnHandleReady attaches to a
// window. Nothing calls OnHandleReady, so the views draw in their flat GDI+ mode and none of these
// is reached there but IsColliding; each draws nothing and reports nothing loaded or hit.
using System;

internal sealed class RenderHost
{
	public void Attach(IntPtr handle)
	{
	}

	public void SetCamera(float eyeX, float eyeY, float eyeZ, float atX, float atY, float atZ)
	{
	}

	public int LoadMesh(string path)
	{
		return 0;
	}

	public int LoadSprite(string path)
	{
		return 0;
	}

	public bool BeginScene(int r, int g, int b)
	{
		return false;
	}

	public void RenderModel(int id)
	{
	}

	public void DrawText(string text, int x, int y, int size, int argb)
	{
	}

	public void EndScene()
	{
	}

	public void Present()
	{
	}

	public void SetModelPosition(int id, float x, float y, float z)
	{
	}

	public void SetModelRotation(int id, float angle)
	{
	}

	public bool IsColliding(int first, int second)
	{
		return false;
	}
}
