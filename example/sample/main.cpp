#include "stdafx.h"
#include "geometry.h"

int main()
{
    geo::Vector vectors[] = { geo::Vector(3, 4), geo::Vector(1, 1).scaled(2) };
    double total = geo::sum_of_lengths(vectors, 2);
    std::printf("total length: %f\n", total);
    return 0;
}
