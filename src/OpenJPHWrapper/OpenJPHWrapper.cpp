// OpenJPHWrapper: the native HTJ2K library that MyHTJ2KEncoder and MyHTJ2KDecoder call, over OpenJPH.
#include <cstdint>
#include <cstring>
#include <exception>
#include <vector>
#include <openjph/ojph_arch.h>
#include <openjph/ojph_codestream.h>
#include <openjph/ojph_file.h>
#include <openjph/ojph_mem.h>
#include <openjph/ojph_params.h>

using namespace ojph;

// Holds the output of its last call while it lives.
struct Wrapper
{
    std::vector<uint8_t> output;
};

// Sample index of component c of pixel (x, y), plane by plane when planar.
static size_t position(ui32 x, ui32 y, ui32 c, ui32 width, ui32 height, ui32 components, bool planar)
{
    return planar ? ((size_t)c * height + y) * width + x : ((size_t)y * width + x) * components + c;
}

extern "C" void* Create()
{
    return new Wrapper();
}

extern "C" void Destroy(Wrapper* wrapper)
{
    delete wrapper;
}

extern "C" const uint8_t* Compress(Wrapper* wrapper, const uint8_t* inputData, intptr_t dataSize, const char* photometricInterpretation,
    intptr_t width, intptr_t height, intptr_t bitDepth, intptr_t isSigned, intptr_t planarConfig, const char* transferSyntax,
    intptr_t quality, intptr_t* compressedSize)
{
    *compressedSize = 0;
    bool grey = !strcmp(photometricInterpretation, "MONOCHROME1") || !strcmp(photometricInterpretation, "MONOCHROME2")
        || !strcmp(photometricInterpretation, "PALETTE COLOR");
    ui32 components = grey ? 1 : 3, bytes = bitDepth > 8 ? 2 : 1;
    if (bitDepth > 16 || dataSize < width * height * components * bytes)
        return nullptr;
    try
    {
        codestream stream;
        param_siz siz = stream.access_siz();
        siz.set_image_extent(point((ui32)width, (ui32)height));
        siz.set_num_components(components);
        for (ui32 c = 0; c < components; c++)
            siz.set_component(c, point(1, 1), (ui32)bitDepth, isSigned != 0);
        bool lossy = !strcmp(transferSyntax, "1.2.840.10008.1.2.4.203");
        param_cod cod = stream.access_cod();
        cod.set_reversible(!lossy);
        cod.set_color_transform(!strcmp(photometricInterpretation, "RGB"));
        if (!strcmp(transferSyntax, "1.2.840.10008.1.2.4.202"))
            cod.set_progression_order("RPCL");
        if (lossy)
            stream.access_qcd().set_irrev_quant(quality / 1000.0f);
        stream.set_planar(false);
        mem_outfile file;
        file.open();
        stream.write_headers(&file);
        ui32 c;
        line_buf* line = stream.exchange(nullptr, c);
        for (ui32 y = 0; y < height; y++)
            for (ui32 i = 0; i < components; i++)
            {
                for (ui32 x = 0; x < width; x++)
                {
                    const uint8_t* p = inputData + position(x, y, c, width, height, components, planarConfig) * bytes;
                    uint16_t v = bytes == 1 ? p[0] : p[0] | p[1] << 8;
                    line->i32[x] = !isSigned ? v : bytes == 1 ? (int8_t)v : (int16_t)v;
                }
                line = stream.exchange(line, c);
            }
        stream.flush();
        wrapper->output.assign(file.get_data(), file.get_data() + file.tell());
        stream.close();
    }
    catch (const std::exception&)
    {
        return nullptr;
    }
    *compressedSize = wrapper->output.size();
    return wrapper->output.data();
}

extern "C" const uint8_t* Decompress(Wrapper* wrapper, const uint8_t* compressedData, intptr_t dataSize, const char* photometricInterpretation,
    intptr_t planarConfig, intptr_t* decompressedSize)
{
    *decompressedSize = 0;
    try
    {
        mem_infile file;
        file.open(compressedData, dataSize);
        codestream stream;
        stream.read_headers(&file);
        param_siz siz = stream.access_siz();
        ui32 width = siz.get_recon_width(0), height = siz.get_recon_height(0), components = siz.get_num_components();
        ui32 bitDepth = siz.get_bit_depth(0), bytes = bitDepth > 8 ? 2 : 1;
        if (bitDepth > 16)
            return nullptr;
        si32 low = siz.is_signed(0) ? -(1 << (bitDepth - 1)) : 0, high = low + (1 << bitDepth) - 1;
        stream.set_planar(false);
        stream.create();
        wrapper->output.assign((size_t)width * height * components * bytes, 0);
        for (ui32 y = 0; y < height; y++)
            for (ui32 i = 0; i < components; i++)
            {
                ui32 c;
                line_buf* line = stream.pull(c);
                for (ui32 x = 0; x < width; x++)
                {
                    si32 v = line->i32[x] < low ? low : line->i32[x] > high ? high : line->i32[x];
                    uint8_t* p = wrapper->output.data() + position(x, y, c, width, height, components, planarConfig) * bytes;
                    p[0] = (uint8_t)v;
                    if (bytes == 2)
                        p[1] = (uint8_t)(v >> 8);
                }
            }
        stream.close();
    }
    catch (const std::exception&)
    {
        return nullptr;
    }
    *decompressedSize = wrapper->output.size();
    return wrapper->output.data();
}
