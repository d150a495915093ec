using UnityEngine;

/// <summary>
/// The soil quality compute shader's kernel 0, over what SoilQualityModule binds: each tile's
/// current quality moves toward its aim quality, down at soilQualityDecreasePerMinute (faster by
/// perTokenDegradation for each soil drainer token of the trees around) and up at
/// soilQualityIncreasePerMinute (faster by the weather's gain percentage), without passing the
/// aim. A tile of unusable land keeps its quality. Reads inputQuality, writes outputQuality; the
/// grid's size is the global CS_CONSTANT_BUFFER that TemperatureModule sets.
/// </summary>
public class SoilQualityComputeShader : ComputeShaderProgram
{
    //numthreads(8, 8, 1), as SoilQualityModule counts the thread groups
    private const int threadsPerGroupX = 8;
    private const int threadsPerGroupY = 8;

    public override void Dispatch(ComputeShader shader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
    {
        TemperatureModule.CS_CONSTANT_BUFFER[] constant = new TemperatureModule.CS_CONSTANT_BUFFER[1];
        shader.GetConstantBuffer("CS_CONSTANT_BUFFER").GetData(constant);
        SoilQualityModule.CS_FRAME_QUALITY_BUFFER[] frameData = new SoilQualityModule.CS_FRAME_QUALITY_BUFFER[1];
        shader.GetConstantBuffer("CS_FRAME_QUALITY_BUFFER").GetData(frameData);
        SoilQualityModule.CS_FRAME_QUALITY_BUFFER frame = frameData[0];

        int columns = (int)constant[0].columns;
        int rows = (int)constant[0].rows;
        SoilQualityModule.GridData[] gridData = new SoilQualityModule.GridData[columns * rows];
        shader.GetBuffer(kernelIndex, "inputConstant").GetData(gridData);
        float[] input = new float[columns * rows];
        shader.GetBuffer(kernelIndex, "inputQuality").GetData(input);
        float[] output = new float[columns * rows];
        ComputeBuffer outputBuffer = shader.GetBuffer(kernelIndex, "outputQuality");
        outputBuffer.GetData(output);

        // Threads past the last column or row do nothing.
        int maxX = Mathf.Min(columns, threadGroupsX * threadsPerGroupX);
        int maxY = Mathf.Min(rows, threadGroupsY * threadsPerGroupY);
        for (int y = 0; y < maxY; y++)
        {
            for (int x = 0; x < maxX; x++)
            {
                int id = x + y * columns;
                SoilQualityModule.GridData data = gridData[id];
                float quality = input[id];

                if (data.unusableLand == 0)
                {
                    if (quality > data.aimQualityFloat)
                    {
                        float decrease = frame.soilQualityDecreasePerMinute * (1 + data.soilDrainerTokens * frame.perTokenDegradation);
                        quality = Mathf.Max(data.aimQualityFloat, quality - decrease);
                    }
                    else if (quality < data.aimQualityFloat)
                    {
                        float increase = frame.soilQualityIncreasePerMinute * (1 + frame.soilWeatherGainSpeedIncreasePercentage);
                        quality = Mathf.Min(data.aimQualityFloat, quality + increase);
                    }
                }

                output[id] = quality;
            }
        }

        outputBuffer.SetData(output);
    }
}
