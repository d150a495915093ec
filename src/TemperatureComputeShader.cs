using UnityEngine;

/// <summary>
/// The temperature compute shader's kernel 0, over what TemperatureModule binds: each tile's
/// temperature moves toward a target made of the global temperature, the mean of its neighbours
/// and the lit heat sources on the tile, weighted by the WeatherData weights, and the tile takes
/// percentageDifferenceChange of the difference each step. The global part is shielded by the
/// tile's roof and wall protection (1 = fully exposed), so a roofed and walled tile keeps more of
/// what its neighbours and heat sources give it. The target is the weighted mean of the parts the
/// tile has: a heat source that is off or absent (0) is left out rather than counted as 0 °C, so an
/// open tile follows the global temperature. Reads inputTemperature, writes output; tile (x, y) is
/// at index x + y * columns.
/// </summary>
public class TemperatureComputeShader : ComputeShaderProgram
{
    //numthreads(8, 8, 1), as TemperatureModule counts the thread groups
    private const int threadsPerGroupX = 8;
    private const int threadsPerGroupY = 8;

    public override void Dispatch(ComputeShader shader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
    {
        TemperatureModule.CS_CONSTANT_BUFFER[] constant = new TemperatureModule.CS_CONSTANT_BUFFER[1];
        shader.GetConstantBuffer("CS_CONSTANT_BUFFER").GetData(constant);
        TemperatureModule.CS_FRAME_BUFFER[] frameData = new TemperatureModule.CS_FRAME_BUFFER[1];
        shader.GetConstantBuffer("CS_FRAME_BUFFER").GetData(frameData);
        TemperatureModule.CS_FRAME_BUFFER frame = frameData[0];

        int columns = (int)constant[0].columns;
        int rows = (int)constant[0].rows;
        TemperatureModule.GridData[] gridData = new TemperatureModule.GridData[columns * rows];
        shader.GetBuffer(kernelIndex, "inputConstant").GetData(gridData);
        float[] input = new float[columns * rows];
        shader.GetBuffer(kernelIndex, "inputTemperature").GetData(input);
        float[] output = new float[columns * rows];
        ComputeBuffer outputBuffer = shader.GetBuffer(kernelIndex, "output");
        outputBuffer.GetData(output);

        // Threads past the last column or row do nothing.
        int maxX = Mathf.Min(columns, threadGroupsX * threadsPerGroupX);
        int maxY = Mathf.Min(rows, threadGroupsY * threadsPerGroupY);
        for (int y = 0; y < maxY; y++)
        {
            for (int x = 0; x < maxX; x++)
            {
                int id = x + y * columns;
                TemperatureModule.GridData data = gridData[id];

                float neighbourSum = 0;
                int neighbourCount = 0;
                if (x > 0) { neighbourSum += input[id - 1]; neighbourCount++; }
                if (x < columns - 1) { neighbourSum += input[id + 1]; neighbourCount++; }
                if (y > 0) { neighbourSum += input[id - columns]; neighbourCount++; }
                if (y < rows - 1) { neighbourSum += input[id + columns]; neighbourCount++; }

                float globalWeight = frame.globalAffectPercentage * data.roofProtectionPercentage * data.wallProtectionPercentage;
                float weight = globalWeight;
                float sum = frame.globalTemperature * globalWeight;
                if (neighbourCount > 0)
                {
                    weight += frame.neighbourAffectPercentage;
                    sum += neighbourSum / neighbourCount * frame.neighbourAffectPercentage;
                }
                AddHeatSource(data.structureHeatSourceTemperature, frame.heatSourceStructureAffectPercentage, ref sum, ref weight);
                AddHeatSource(data.decorationHeatSourceTemperature1, frame.heatSourceDecorationAffectPercentage, ref sum, ref weight);
                AddHeatSource(data.decorationHeatSourceTemperature2, frame.heatSourceDecorationAffectPercentage, ref sum, ref weight);
                AddHeatSource(data.decorationHeatSourceTemperature3, frame.heatSourceDecorationAffectPercentage, ref sum, ref weight);
                AddHeatSource(data.decorationHeatSourceTemperature4, frame.heatSourceDecorationAffectPercentage, ref sum, ref weight);
                AddHeatSource(data.decorationHeatSourceTemperature5, frame.heatSourceDecorationAffectPercentage, ref sum, ref weight);

                // A tile with no weight at all keeps its temperature.
                float target = weight > 0 ? sum / weight : input[id];
                output[id] = input[id] + (target - input[id]) * frame.percentageDifferenceChange;
            }
        }

        outputBuffer.SetData(output);
    }

    private static void AddHeatSource(float temperature, float affectPercentage, ref float sum, ref float weight)
    {
        if (temperature != 0)
        {
            sum += temperature * affectPercentage;
            weight += affectPercentage;
        }
    }
}
