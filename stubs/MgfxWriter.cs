// Stand-in for the HLSL compile that MonoGame's effect compiler (mgfxc) runs under Wine: writes
// the OpenGL MGFX of a .fx whose vertex shader multiplies the position by its one float4x4
// parameter and passes the colour on, and whose pixel shader returns that colour. The parameter,
// technique and pass names are read from the .fx. Run by stubs/wine64: MgfxWriter.cs INPUT OUTPUT
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

string source = File.ReadAllText(args[0]);
string matrix = Regex.Match(source, @"float4x4\s+(\w+)\s*;").Groups[1].Value;
string technique = Regex.Match(source, @"technique\s+(\w+)").Groups[1].Value;
string pass = Regex.Match(source, @"pass\s+(\w+)").Groups[1].Value;
// The constant buffer is named after the parameter, so its GLSL uniform holds the matrix's
// columns: dotting the position with each gives position × matrix.
string vertexShader = $"uniform vec4 {matrix}[4];\nattribute vec4 position;\nattribute vec4 color;\nvarying vec4 vColor;\n"
    + $"void main()\n{{\n    gl_Position = vec4(dot(position, {matrix}[0]), dot(position, {matrix}[1]), dot(position, {matrix}[2]), dot(position, {matrix}[3]));\n    vColor = color;\n}}\n";
string pixelShader = "varying vec4 vColor;\nvoid main()\n{\n    gl_FragColor = vColor;\n}\n";
const int signature = 0x5846474D;

using var writer = new BinaryWriter(File.Create(args[1]));
writer.Write(signature);
writer.Write((byte)10);
writer.Write((byte)0);
writer.Write(BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(source))));
// One constant buffer of 64 bytes holding parameter 0 at offset 0.
writer.Write(1);
writer.Write(matrix);
writer.Write((short)64);
writer.Write(1);
writer.Write(0);
writer.Write((ushort)0);
// Shader 0 is the vertex shader, reading the buffer and two attributes; shader 1 the pixel shader.
writer.Write(2);
writer.Write(true);
WriteCode(vertexShader);
writer.Write((byte)0);
writer.Write((byte)1);
writer.Write((byte)0);
writer.Write((byte)2);
WriteAttribute("position", 0, 0);
WriteAttribute("color", 1, 1);
writer.Write(false);
WriteCode(pixelShader);
writer.Write((byte)0);
writer.Write((byte)0);
writer.Write((byte)0);
// The parameter: class Matrix, type Single, 4 × 4 zeros.
writer.Write(1);
writer.Write((byte)2);
writer.Write((byte)3);
writer.Write(matrix);
writer.Write("");
writer.Write(0);
writer.Write((byte)4);
writer.Write((byte)4);
writer.Write(0);
writer.Write(0);
for (int i = 0; i < 16; i++)
{
    writer.Write(0f);
}
// One technique with one pass using both shaders and no render states.
writer.Write(1);
writer.Write(technique);
writer.Write(0);
writer.Write(1);
writer.Write(pass);
writer.Write(0);
writer.Write(0);
writer.Write(1);
writer.Write(false);
writer.Write(false);
writer.Write(false);
writer.Write(signature);

void WriteCode(string code)
{
    writer.Write(code.Length);
    writer.Write(Encoding.ASCII.GetBytes(code));
}

void WriteAttribute(string name, byte usage, short location)
{
    writer.Write(name);
    writer.Write(usage);
    writer.Write((byte)0);
    writer.Write(location);
}
