/*
 * On start, reads the shader name of each shared material on this renderer, then assigns each
 * material the shader that Shader.Find returns for that name.
 */
using UnityEngine;

public class ApplyShader : MonoBehaviour
{
	Material[] thisMaterial;
	
	string[] shaders;
	
	void Start()
	{
		thisMaterial = renderer.sharedMaterials;
		
		shaders = new string[thisMaterial.Length];
		
		for (int i = 0; i < thisMaterial.Length; i++)
		{
			shaders[i] = thisMaterial[i].shader.name;
		}
		
		for (int i = 0; i < thisMaterial.Length; i++)
		{
			thisMaterial[i].shader = Shader.Find(shaders[i]);
		}
	}
}
